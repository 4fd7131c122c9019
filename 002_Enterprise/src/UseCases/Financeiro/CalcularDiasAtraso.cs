using Enterprise.DB;
using Enterprise.UseCases.Calendario;
using Enterprise.Utils;

namespace Enterprise.UseCases.Financeiro
{
  public record CalcularDiasAtrasoInput
  {
    public DateTime? Vencimento { get; set; }
    public DateTime? Pagamento { get; set; }
    public int FilialOid { get; set; }
  }

  public record CalcularDiasAtrasoOutput
  {
    /// <summary>Dias entre o vencimento e o pagamento; 0 quando pago até o vencimento (movido para o próximo dia útil).</summary>
    public int Dias { get; set; }

    /// <summary>Vencimento movido para o próximo dia útil da filial (nulo sem vencimento).</summary>
    public DateTime? VencimentoUtil { get; set; }
  }

  /// <summary>
  /// Dias de atraso de um documento financeiro: o vencimento que cai num dia não útil da filial passa para o próximo
  /// dia útil; pago até esse dia não há atraso; depois dele, o atraso conta desde o vencimento original.
  /// </summary>
  public class CalcularDiasAtraso
  {
    public ResultadoOperacao<CalcularDiasAtrasoOutput> Executar(CalcularDiasAtrasoInput input, EnterpriseDBContext dbContext)
    {
      try
      {
        var output = new CalcularDiasAtrasoOutput();
        if (input?.Vencimento == null || input.Pagamento == null)
          return ResultadoOperacao<CalcularDiasAtrasoOutput>.Sucesso(output);

        var vencimento = input.Vencimento.Value.Date;
        var pagamento = input.Pagamento.Value.Date;

        output.VencimentoUtil = new ObterProximoDiaUtil()
          .Executar(new ObterProximoDiaUtil.Input { Data = vencimento, FilialOid = input.FilialOid }, dbContext)
          .RBang().DiaUtil.Date;

        output.Dias = pagamento > output.VencimentoUtil.Value ? (pagamento - vencimento).Days : 0;
        return ResultadoOperacao<CalcularDiasAtrasoOutput>.Sucesso(output);
      }
      catch (Exception ex)
      {
        return ObterResultadoOperacaoParaExcecao<CalcularDiasAtrasoOutput>.Obter(ex);
      }
    }
  }
}
