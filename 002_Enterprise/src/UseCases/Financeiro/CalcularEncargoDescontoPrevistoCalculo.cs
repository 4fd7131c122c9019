using Enterprise.DB;
using Enterprise.Oids;
using Enterprise.Utils;

namespace Enterprise.UseCases.Financeiro
{
  /// <summary>
  /// Valor previsto de um encargo (juros, multa), desconto, tarifa ou custas de cartório de um documento,
  /// para a data de pagamento informada.
  /// - O tipo vem da categoria-pai do encargo (Oid.Categoria.DESCONTO, TARIFA, CUSTAS_CARTORIO; o resto é encargo).
  /// - O tratamento (Oid.Categoria.CalculoEncargo) diz como o valor do encargo se aplica ao valor base:
  ///   SOMA_ABSOLUTA: o valor uma vez; CALCULO_ABSOLUTO: o valor por dia de atraso;
  ///   SOMA_PERCENTUAL: o percentual sobre o valor base uma vez; CALCULO_PERCENTUAL: o percentual por dia de atraso;
  ///   SOMA_INCONDICIONAL: o valor uma vez, com ou sem atraso.
  /// - Desconto vale até a data de incidência (ou até o vencimento, sem ela); encargo só existe com atraso,
  ///   contado desde o vencimento ou desde a última baixa parcial, se posterior.
  /// - Tarifa e custas de cartório são sempre cobradas.
  /// </summary>
  public class CalcularEncargoDescontoPrevisto
  {
    public ResultadoOperacao<CalcularEncargoDescontoPrevistoOutput> Executar(CalcularEncargoDescontoPrevistoInput input, EnterpriseDBContext dbContext)
    {
      try
      {
        var output = new CalcularEncargoDescontoPrevistoOutput
        {
          Desconto = input.OidSuperCategoria == Oid.Categoria.DESCONTO,
          Tarifa = input.OidSuperCategoria == Oid.Categoria.TARIFA,
          CustasCartorio = input.OidSuperCategoria == Oid.Categoria.CUSTAS_CARTORIO
        };

        var pagamento = input.Pagamento.Date;
        var vencimento = input.Vencimento?.Date;

        if (output.Desconto)
        {
          var limite = input.IncidenciaDesconto?.Date ?? vencimento;
          if (limite == null || pagamento > limite.Value)
            return ResultadoOperacao<CalcularEncargoDescontoPrevistoOutput>.Sucesso(output);

          output.ValorCalculado = _Aplicar(input, 1);
          return ResultadoOperacao<CalcularEncargoDescontoPrevistoOutput>.Sucesso(output);
        }

        if (output.Tarifa || output.CustasCartorio || input.OidTratamento == Oid.Categoria.CalculoEncargo.SOMA_INCONDICIONAL)
        {
          output.ValorCalculado = _Aplicar(input, 1);
          return ResultadoOperacao<CalcularEncargoDescontoPrevistoOutput>.Sucesso(output);
        }

        if (vencimento == null || pagamento <= vencimento.Value)
          return ResultadoOperacao<CalcularEncargoDescontoPrevistoOutput>.Sucesso(output);

        var inicioAtraso = input.UltimaBaixaParcial?.Date > vencimento.Value ? input.UltimaBaixaParcial.Value.Date : vencimento.Value;
        var diasAtraso = Math.Max(0, (pagamento - inicioAtraso).Days);

        var porDia = input.OidTratamento == Oid.Categoria.CalculoEncargo.CALCULO_ABSOLUTO
                     || input.OidTratamento == Oid.Categoria.CalculoEncargo.CALCULO_PERCENTUAL;

        output.ValorCalculado = porDia ? _Aplicar(input, diasAtraso) : (diasAtraso > 0 ? _Aplicar(input, 1) : 0M);
        return ResultadoOperacao<CalcularEncargoDescontoPrevistoOutput>.Sucesso(output);
      }
      catch (Exception ex)
      {
        return ObterResultadoOperacaoParaExcecao<CalcularEncargoDescontoPrevistoOutput>.Obter(ex);
      }
    }

    private static decimal _Aplicar(CalcularEncargoDescontoPrevistoInput input, int vezes)
    {
      var percentual = input.OidTratamento == Oid.Categoria.CalculoEncargo.SOMA_PERCENTUAL
                       || input.OidTratamento == Oid.Categoria.CalculoEncargo.CALCULO_PERCENTUAL;

      var valor = percentual ? input.ValorBase * input.ValorEncargo / 100M : input.ValorEncargo;
      return Math.Round(valor * vezes, 2);
    }
  }
}
