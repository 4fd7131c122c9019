/*
 * Result of registering a neighbourhood: its Oid and internal name.
 */
namespace Enterprise.UseCases.Bairro.Contratos
{
  public record DadosCadastrarBairroOutput
  {
    public int Oid { get; set; }

    public string NomeInterno { get; set; }
  }
}
