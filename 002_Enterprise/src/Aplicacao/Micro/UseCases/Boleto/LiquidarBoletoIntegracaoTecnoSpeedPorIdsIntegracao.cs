/*
 * Settles a caller-supplied list of integration ids through LiquidarBoletoIntegracaoTecnoSpeed. It
 * uses the same per-id logic as the date-based use case but does not query the external API. Each
 * id is checked against ControlesLiquidacoesBoletosTecnoSpeed first: ids with a control row are
 * reported from it, and the rest are settled with a synthetic liquidation notice. The output has
 * one LiquidacoesOutput per input id, in input order.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Utils;
using Enterprise.Web;

namespace Enterprise.UseCases.Boleto
{
    public class LiquidarBoletoIntegracaoTecnoSpeedPorIdsIntegracao
    {
        public ResultadoOperacao<List<LiquidacoesOutput>> Executar(List<string> idsIntegracao, UsuarioLogado usuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                var retorno = new List<LiquidacoesOutput>();

                // A null list throws NullReferenceException, which is caught below, while an empty
                // list returns SUCCESS with no rows. Duplicate ids are processed once per
                // occurrence.
                idsIntegracao.ForEach(idIntegracao =>
                {
                    // More than one control row for an id makes SingleOrDefault throw, which
                    // abandons the batch and discards the outputs already collected in favour of
                    // the error result.
                    var nCarregados = dbContext.ControlesLiquidacoesBoletosTecnoSpeed.Where(x => x.IdIntegracao == idIntegracao).SingleOrDefault();

                    if (nCarregados == null)
                    {
                        var boleto = new BoletoLiquidadoSimplificadoInput
                        {
                            TipoWH = "notifica_liquidou",
                            Titulo = new BoletoLiquidadoSimplificadoInput.TituloInfo
                            {
                                Idintegracao = idIntegracao,
                                Situacao = "LIQUIDADO"
                            }
                        };

                        // Passes an empty token with ignorarToken: true, the same call the
                        // date-based use case makes.
                        var resultado = new LiquidarBoletoIntegracaoTecnoSpeed().Executar(boleto, string.Empty, dbContext, transactionContext, ignorarToken: true, usuario);

                        if (resultado.Status == StatusOperacao.SUCESSO)
                        {
                            retorno.Add(new LiquidacoesOutput { Idintegracao = idIntegracao, Situacao = StatusLiquidacaoBoletoTecnoSpeed.LIQUIDADO_INTEGRACAO.ToString(), Mensagem = "Boleto liquidado com sucesso." });
                        }
                        else
                        {
                            retorno.Add(new LiquidacoesOutput { Idintegracao = idIntegracao, Situacao = resultado.Status.ToString(), Mensagem = resultado.Erro.Mensagem });
                        }
                    }
                    else
                    {
                        retorno.Add(new LiquidacoesOutput { Idintegracao = idIntegracao, Situacao = nCarregados.Status, Mensagem = nCarregados.Observacao });
                    }
                });

                return new ResultadoOperacao<List<LiquidacoesOutput>> { Status = StatusOperacao.SUCESSO, Resultado = retorno };
            }
            catch (Exception ex)
            {
                log.Error($"Erro ao liquidar boleto via integração TecnoSpeed: {ex.Message}");
                return Utils.ObterResultadoOperacaoParaExcecao<List<LiquidacoesOutput>>.Obter(ex);
            }
        }

        private readonly Log log = new("LiquidarBoletoIntegracaoTecnoSpeedPorIdsIntegracao");
    }
}
