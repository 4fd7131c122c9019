/*
 * Lists payment forms with their default rate and their weekend and holiday item names, optionally
 * limited by instalment type. Executar stores the context on the instance, runs the null-input
 * check, and then runs the SQL query built with SqlTextBuilder.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Financeiro
{
  /// <summary>
  /// Lista as formas de pagamento, opcionalmente filtradas pelos tipos de parcela (A vista, Com entrada, Parcelado)
  /// </summary>
  public class ListarFormasDePagamento
  {
    protected EnterpriseDBContext _dbContext;

    public ResultadoOperacao<List<ListarFormasDePagamentoOutput>> Executar(ListarFormasDePagamentoInput input, EnterpriseDBContext dbContext)
    {
      // The query step reads this field, so it must be assigned before the call below.
      _dbContext = dbContext;
      return ExecutarParaObterResultadoOperacao.Executar(input, _ => _ExecutarValidacoes(input), _ => _ProcessarAposValidacoes(input));
    }

    private ResultadoValidacao<bool> _ExecutarValidacoes(ListarFormasDePagamentoInput input)
    {
      return new PipelineValidacoes<bool>(true)
            .Adicionar(_ => input != null, "Input não foi informado.")
            .Executar();
    }

    public List<ListarFormasDePagamentoOutput> _ProcessarAposValidacoes(ListarFormasDePagamentoInput input)
    {
      var bd = new SqlTextBuilder();
      // The inner joins drop any form whose RFIMDESEMANA or RFERIADO has no matching ITEM row.
      bd.Adicionar(@"SELECT F.Oid, F.Nome, F.TaxaPadrao, W.NOME FimDeSemana, F.RFIMDESEMANA FimDeSemanaOid, H.NOME Feriado, F.RFERIADO FeriadoOid ")
        .Adicionar(@"FROM FORMADEPAGAR_R F ")
        .Adicionar(@" JOIN ITEM W ON W.OID = F.RFIMDESEMANA ")
        .Adicionar(@" JOIN ITEM H ON H.OID = F.RFERIADO ")
        .Adicionar(@"WHERE F.OID > 7");
      // When no flag is set, no instalment filter is added and every form that passes the OID
      // condition is listed.
      if (input.AVista || input.ComEntrada || input.Parcelado)
      {
        // Each set flag adds one RTIPO code; for example, AVista and Parcelado together give
        // [1159, 2311].
        var tipos = new List<int>();
        if (input.AVista)
          tipos.Add(1159);
        if (input.ComEntrada)
          tipos.Add(1160);
        if (input.Parcelado)
          tipos.Add(2311);

        // A form is kept when at least one PARCELA row references it with an RTIPO in the list;
        // the closing parenthesis ends the EXISTS subquery.
        bd.Adicionar(@"AND EXISTS(SELECT 1 FROM PARCELA WHERE RFORMADEPAGAR = F.OID ")
          .ConcatenarAndCondicaoIn("RTIPO", tipos)
          .Concatenar(")");
      }
      bd.Adicionar("ORDER BY F.NOME");

      var dados = bd.BuscarDados<ListarFormasDePagamentoOutput>(_dbContext);
      return dados;
    }

    public ListarFormasDePagamento()
    { }
  }

  public record ListarFormasDePagamentoInput
  {
    public bool AVista { get; set; }
    public bool Parcelado { get; set; }
    public bool ComEntrada { get; set; }
  }

  public record ListarFormasDePagamentoOutput
  {
    public int Oid { get; set; }
    public string? Nome { get; set; }
    public double? TaxaPadrao { get; set; }
    public string? FimDeSemana { get; set; }
    public int FeriadoOid { get; set; }
    public string? Feriado { get; set; }
    public int FimDeSemanaOid { get; set; }
  }
}
