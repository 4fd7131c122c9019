/*
 * Settles bank slips that the TecnoSpeed boleto API reports as liquidated on a given payment date.
 * Executar fetches that list over HTTP through _ObterBoletosLiquidadosComPagamentoNaData, which
 * authenticates with the emitter's CNPJ and token read from Aditivos. It then feeds each
 * integration id to LiquidarBoletoIntegracaoTecnoSpeed as a synthetic liquidation notice, unless
 * ControlesLiquidacoesBoletosTecnoSpeed already holds a row for it. The result has one
 * LiquidacoesOutput per id returned by the API, holding either the fresh outcome or the status
 * already stored.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.Utils;
using Enterprise.Web;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Enterprise.UseCases.Boleto
{
    public class LiquidarBoletoIntegracaoTecnoSpeedAindaNaoProcessadoPorDataPagamento
    {
        public ResultadoOperacao<List<LiquidacoesOutput>> Executar(string dataFormato_AAAA_MM_DD, int oidEmitente, UsuarioLogado usuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                var retorno = new List<LiquidacoesOutput>();

                // Blocks on the async fetch, so a failed request surfaces here as an
                // AggregateException and goes straight to the catch below, before any id is
                // processed.
                var boletosLiquidados = _ObterBoletosLiquidadosComPagamentoNaData(dataFormato_AAAA_MM_DD, oidEmitente, dbContext).Result;

                // A null response, null Dados or an empty list skips all work and still returns
                // SUCCESS with an empty list.
                if (boletosLiquidados != null && boletosLiquidados.Dados != null && boletosLiquidados.Dados.Count > 0)
                {
                    var idsIntegracao = boletosLiquidados.Dados.Select(x => x.IdIntegracao).ToList();

                    // Every id is logged before any settlement starts, so the log shows the whole
                    // batch even if processing stops partway.
                    idsIntegracao.ForEach(idIntegracao => {

                        log.Info(idIntegracao ?? "");
                    });

                    idsIntegracao.ForEach(idIntegracao =>
                    {
                        // SingleOrDefault throws if two control rows share an id. That exception
                        // ends the loop, and the outputs already collected are discarded in favour
                        // of the error result.
                        var nCarregados = dbContext.ControlesLiquidacoesBoletosTecnoSpeed.Where(x => x.IdIntegracao == idIntegracao).SingleOrDefault();

                        // Only ids with no control row are sent to settlement; for the others, the
                        // stored Status and Observacao are echoed back unchanged.
                        if (nCarregados == null)
                        {
                            // Builds the same shape as a 'notifica_liquidou' notice so the
                            // ordinary settlement path can be reused, passing an empty token
                            // together with ignorarToken: true.
                            var boleto = new BoletoLiquidadoSimplificadoInput
                            {
                                TipoWH = "notifica_liquidou",
                                Titulo = new BoletoLiquidadoSimplificadoInput.TituloInfo
                                {
                                    Idintegracao = idIntegracao,
                                    Situacao = "LIQUIDADO"
                                }
                            };

                            var resultado = new LiquidarBoletoIntegracaoTecnoSpeed().Executar(boleto, string.Empty, dbContext, transactionContext, ignorarToken: true, usuario);

                            if (resultado.Status == StatusOperacao.SUCESSO)
                            {
                                retorno.Add(new LiquidacoesOutput { Idintegracao = idIntegracao, Situacao = StatusLiquidacaoBoletoTecnoSpeed.LIQUIDADO_INTEGRACAO.ToString(), Mensagem = "Boleto liquidado com sucesso." });
                            } 
                            else
                            {
                                // On failure the status name and resultado.Erro.Mensagem are
                                // recorded, and the loop moves on to the next id.
                                retorno.Add(new LiquidacoesOutput { Idintegracao = idIntegracao, Situacao = resultado.Status.ToString(), Mensagem = resultado.Erro.Mensagem });
                            }
                        }
                        else
                        {
                            retorno.Add(new LiquidacoesOutput { Idintegracao = idIntegracao, Situacao = nCarregados.Status, Mensagem = nCarregados.Observacao });
                        }
                    });
                }

                return new ResultadoOperacao<List<LiquidacoesOutput>> { Status = StatusOperacao.SUCESSO, Resultado = retorno };
            }
            catch (Exception ex)
            {
                // Any exception from the HTTP call, deserialization or the database ends here and
                // becomes the error result built by ObterResultadoOperacaoParaExcecao.
                log.Error($"Erro ao liquidar boleto via integração TecnoSpeed: {ex.Message}");
                return Utils.ObterResultadoOperacaoParaExcecao<List<LiquidacoesOutput>>.Obter(ex);
            }
        }

        /// <summary>
        /// Asks the API for slips in situation Liquidado paid on dataPagamento, which is inserted
        /// into the query string as given without any format check. The response body is
        /// deserialized into BoletoLiquidadoCompletoInput. A non-success status throws, with the
        /// status code, reason, URL and body in the message.
        /// </summary>
        public async Task<BoletoLiquidadoCompletoInput> _ObterBoletosLiquidadosComPagamentoNaData(string dataPagamento, int oidEmitente, EnterpriseDBContext dbContext)
        {
            var url = $"https://plugboleto.com.br/api/v1/boletos?contacodigobanco=077&situacao=Liquidado&PagamentoData={dataPagamento}";

            // The CNPJ header keeps only letters and digits, so '12.345.678/0001-90' becomes
            // '12345678000190'. If no CNPJ is stored, the lookup returns null and Regex.Replace
            // throws ArgumentNullException.
            var headers = new Dictionary<string, string>() {
                { "cnpj-cedente", Regex.Replace(_ObterCnpjTecnoSpeed((oidEmitente, dbContext)), @"[^a-zA-Z0-9]+", "", RegexOptions.Compiled) },
                { "token-cedente", _ObterTokenTecnoSpeed((oidEmitente, dbContext))}
            };

            // A new HttpClient is created and disposed on each call, so the headers added below
            // belong to this request only.
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.UserAgent.ParseAdd($"ApiEnterpriseGalraRo/{ObterVersao._()}");

                foreach (var header in headers)
                {
                    httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                }

                HttpResponseMessage response = await httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    string responseBody = await response.Content.ReadAsStringAsync();

                    var boletos = JsonConvert.DeserializeObject<BoletoLiquidadoCompletoInput>(responseBody);

                    return boletos;
                }
                else
                {
                    throw new Exception($"Erro ao obter boleto liquidado completo da TecnoSpeed. Status Code: {response.StatusCode} | Mensagem: {response.ReasonPhrase} | URL: {url} | Conteúdo: {await response.Content.ReadAsStringAsync()}");
                }
            }
        }

        private readonly Log log = new("LiquidarBoletoIntegracaoTecnoSpeedAindaNaoProcessadoPorDataPagamento");

        /// <summary>
        /// Returns ValorTexto of the first Aditivos row that holds the token for the emitter oid in
        /// Item1, skipping rows whose Oid is 7, or null if none matches. The function is built
        /// through MemoizeOneArgument, taking the (oid, context) tuple as its single argument.
        /// </summary>
        public Func<(int, EnterpriseDBContext), string> _ObterTokenTecnoSpeed = new MemoizeOneArgument<(int, EnterpriseDBContext), string>(((int, EnterpriseDBContext) input) =>
        {
            var aditivo = input.Item2.Aditivos.Where(x => x.Oid != 7 && x.DadoAdicionalOid == Oid.DadoAdicional.TOKEN_PLUGBOLETO_TECNOSPEED && x.ItemOid == input.Item1).FirstOrDefault();

            return aditivo?.ValorTexto;
        }).Memoize();

        /// <summary>
        /// Same lookup as _ObterTokenTecnoSpeed, but for the CNPJ data item.
        /// </summary>
        public Func<(int, EnterpriseDBContext), string> _ObterCnpjTecnoSpeed = new MemoizeOneArgument<(int, EnterpriseDBContext), string>(((int, EnterpriseDBContext) input) =>
        {
            var aditivo = input.Item2.Aditivos.Where(x => x.Oid != 7 && x.DadoAdicionalOid == Oid.DadoAdicional.CNPJ_PLUGBOLETO_TECNOSPEED && x.ItemOid == input.Item1).FirstOrDefault();

            return aditivo?.ValorTexto;
        }).Memoize();
    }

    /// <summary>
    /// One row per integration id, where Situacao holds LIQUIDADO_INTEGRACAO, the name of a failed
    /// status, or the status stored in the control table.
    /// </summary>
    public record LiquidacoesOutput
    {
        public string Idintegracao { get; set; }
        public string Situacao { get; set; }
        public string Mensagem { get; set; }
    }
}
