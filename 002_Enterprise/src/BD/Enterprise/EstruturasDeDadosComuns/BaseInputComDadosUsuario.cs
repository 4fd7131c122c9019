namespace Enterprise.EstruturasDeDadosComuns;

using System.Text.Json.Serialization;
using Enterprise.Web;

/// <summary>
/// Base record for inputs that need to know the logged-in user.
/// Properties use [JsonIgnore] so they are not deserialized from the HTTP request body.
/// </summary>
public record BaseInputComDadosUsuario
{
    /// <summary>
    /// All five stay null until server code assigns them, since request binding never fills them.
    /// </summary>
    [JsonIgnore] public UsuarioLogado Usuario { get; set; }
    [JsonIgnore] public int? FilialCorrenteOid { get; set; }
    [JsonIgnore] public string FilialCorrenteCodigo { get; set; }
    [JsonIgnore] public int? SessaoAplicativoOid { get; set; }
    [JsonIgnore] public string EstacaoUsuarioLogado { get; set; }
}
