/*
 * Holds a single optional Senha string as input data.
 */
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.SenhaLiberacao;

public class ConsultarPermissaoSenhaInput
{
    public string? Senha { get; set; }
}
