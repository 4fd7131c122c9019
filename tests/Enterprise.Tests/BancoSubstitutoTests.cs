using Enterprise.UseCases.Fiscal;
using Microsoft.Data.Sqlite;

namespace Enterprise.Tests;

/// <summary>
/// Um caso de uso que lê e grava pelo EF roda no substituto SQLite, com o contexto obtido como o programa o obtém.
/// </summary>
[Collection("ambiente")]
public class BancoSubstitutoTests
{
    [Fact]
    public void ApuracaoCdNaoVinculadoGravaEAcumulaOEstornoNoItemDaNota()
    {
        string arquivo = AmbienteDeTeste.NovoBancoSqlite();
        try
        {
            using (var dbContext = new ObterDBContext().Obter())
            {
                dbContext.ItensNotaFiscalEntradaComplemento.Add(new ItemNotaFiscalEntradaComplemento { NumeroOrdem = 10, Item = "001", RegimeEspecialEstornoICMS = 5m });
                dbContext.SaveChanges();
            }

            var entrada = new GravarApuracaoCdNaoVinculadoInput
            {
                Filial = "01", DataInicial = new DateTime(2026, 11, 1), DataFinal = new DateTime(2026, 11, 30), CodPro = "P1",
                NumOrdSaida = 20, ItemSaida = "001", QtdeEstornoSaida = 1m, NumOrdEntrada = 10, ItemEntrada = "001",
                QtdeEstornoEntrada = 1m, EstornoCredito = 2.5m, TipoOperacao = "C"
            };
            using (var dbContext = new ObterDBContext().Obter())
            {
                var resultado = new GravarApuracaoCDNaoVinculado().Executar(new() { entrada, entrada with { NumOrdEntrada = 99 } }, dbContext, new Enterprise.DB.TransactionContext.TransactionContext());

                Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
                Assert.False(resultado.Resultado); // a segunda linha aponta para um item de nota que não existe: nada fica gravado
            }

            using (var dbContext = new ObterDBContext().Obter())
            {
                Assert.Equal(5m, dbContext.ItensNotaFiscalEntradaComplemento.Single().RegimeEspecialEstornoICMS);
                Assert.Empty(dbContext.ApuracoesCdNaoVinculado);

                Assert.True(new GravarApuracaoCDNaoVinculado().Executar(new() { entrada }, dbContext, new Enterprise.DB.TransactionContext.TransactionContext()).Resultado);
            }

            using (var dbContext = new ObterDBContext().Obter())
            {
                Assert.Equal(7.5m, dbContext.ItensNotaFiscalEntradaComplemento.Single().RegimeEspecialEstornoICMS);
                Assert.Equal("P1", dbContext.ApuracoesCdNaoVinculado.Single().CodigoProduto);

                // Excluir a apuração do período devolve ao item o crédito que a gravação somou (não a quantidade estornada).
                var exclusao = new ExcluirApuracaoCDNaoVinculadoPeriodo().Executar("01", entrada.DataInicial, entrada.DataFinal, dbContext, new Enterprise.DB.TransactionContext.TransactionContext());
                Assert.True(exclusao.Status == StatusOperacao.SUCESSO, exclusao.Erro?.Mensagem);
                Assert.Empty(dbContext.ApuracoesCdNaoVinculado);
                Assert.Equal(5m, dbContext.ItensNotaFiscalEntradaComplemento.Single().RegimeEspecialEstornoICMS);
            }
        }
        finally
        {
            SqliteConnection.ClearAllPools();
            File.Delete(arquivo);
        }
    }
}
