/*
 * Wraps the tax use case of the same name for a caller that passes plain values and expects a
 * ResultadoOperacaoFox. It opens a database context, maps the "E"/"S" note type code to TipoNota,
 * runs the inner use case, and copies its status and error. On success it flattens the output into
 * a CBSIBS record: the nullable totals become zero, and the item list becomes a CursorFox.
 * Exceptions raised inside the try block come back as a result from
 * ResultadoOperacaoFox.ObterResultadoExcecao, so those failures are reported through the return
 * value.
 */
using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.UseCases.Tributacao;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.Tributacao
{
    public class BuscarDadosCBSIBS
    {

        /// <summary>
        /// testeUnitario is passed straight to ObterDBContext.Obter, which chooses the context to
        /// open. numeroOrdem and usuarioOid are forwarded unchanged to the inner use case.
        /// </summary>
        public ResultadoOperacaoFox Executar(int numeroOrdem, string tipoNotaFiscal, int usuarioOid, bool testeUnitario)
        {
            // Declared without a value because every path assigns it: the using block on normal
            // completion, or the catch block after any exception.
            ResultadoOperacaoFox resultado;

            try
            {
                // The context is disposed when this block ends, so the inner call and the building
                // of the item mapping both stay inside it.
                using (EnterpriseDBContext contexto = new ObterDBContext().Obter(testeUnitario))
                {
                    Enterprise.UseCases.Tributacao.BuscarDadosCBSIBS buscarDadosCBSIBS = new Enterprise.UseCases.Tributacao.BuscarDadosCBSIBS();
                    // The note type match is exact and case-sensitive. "E" becomes ENTRADA and "S"
                    // becomes SAIDA. Anything else, including null, "e" or "", becomes the enum
                    // value 0, and the inner use case decides what that means.
                    Enterprise.UseCases.Tributacao.BuscarDadosCBSIBS.Input parametros = new Enterprise.UseCases.Tributacao.BuscarDadosCBSIBS.Input
                    {
                        NumeroOrdem = numeroOrdem,
                        TipoNotaFiscal = tipoNotaFiscal == "E" ? TipoNota.ENTRADA : tipoNotaFiscal == "S" ? TipoNota.SAIDA : 0,
                        UsuarioOid = usuarioOid
                    };

                    ResultadoOperacao<Enterprise.UseCases.Tributacao.BuscarDadosCBSIBS.Output> resultadoBuscarDadosCBSIBS = buscarDadosCBSIBS.Executar(parametros, contexto);

                    // Status and error are copied whatever the outcome. On failure Resultado is
                    // never assigned and keeps its default.
                    resultado = new ResultadoOperacaoFox()
                    {
                        Status = resultadoBuscarDadosCBSIBS.Status,
                        Erro = resultadoBuscarDadosCBSIBS.Erro
                    };

                    // The default Status value is treated as success, and only then is the inner
                    // Resultado read. Any other status returns just the copied status and error.
                    if (resultadoBuscarDadosCBSIBS.Status == default)
                    {
                        // Totals collapse null to zero through GetValueOrDefault, so a null
                        // ValorTotalCBS is sent as 0m. Item values are copied as nullable, so a
                        // null per-item value stays null. The projection renames CodigoProduto to
                        // Codigo. If Itens were null, Select would throw ArgumentNullException,
                        // and the catch below would handle it.
                        resultado.Resultado = new CBSIBS()
                        {
                            ValorTotalCBS = resultadoBuscarDadosCBSIBS.Resultado.ValorTotalCBS.GetValueOrDefault(),
                            ValorTotalIBSUF = resultadoBuscarDadosCBSIBS.Resultado.ValorTotalIBSUF.GetValueOrDefault(),
                            ValorTotalIBSMunicipio = resultadoBuscarDadosCBSIBS.Resultado.ValorTotalIBSMunicipio.GetValueOrDefault(),
                            ValorTotalDiferimentoCBS = resultadoBuscarDadosCBSIBS.Resultado.ValorTotalDiferimentoCBS.GetValueOrDefault(),
                            ValorTotalDiferimentoIBSUF = resultadoBuscarDadosCBSIBS.Resultado.ValorTotalDiferimentoIBSUF.GetValueOrDefault(),
                            ValorTotalDiferimentoIBSMunicipio = resultadoBuscarDadosCBSIBS.Resultado.ValorTotalDiferimentoIBSMunicipio.GetValueOrDefault(),
                            Itens = CursorFox.ConverterListaParaCursorFox(resultadoBuscarDadosCBSIBS.Resultado.Itens.Select(p => new CursorItens
                            {
                                Item = p.Item,
                                Codigo = p.CodigoProduto,
                                Referencia = p.Referencia,
                                CodigoFabricante = p.CodigoFabricante,
                                Descricao = p.Descricao,
                                ClassificacaoTributaria = p.ClassificacaoTributaria,
                                CST = p.CST,
                                BaseCalculoCBSIBS = p.BaseCalculoCBSIBS,
                                PercentualReducaoAliquotaCBS = p.PercentualReducaoAliquotaCBS,
                                PercentualCBS = p.PercentualCBS,
                                PercentualAliquotaEfetivaCBS = p.PercentualAliquotaEfetivaCBS,
                                ValorCBS = p.ValorCBS,
                                PercentualReducaoAliquotaIBS = p.PercentualReducaoAliquotaIBS,
                                PercentualIBSUF = p.PercentualIBSUF,
                                PercentualAliquotaEfetivaIBSUF = p.PercentualAliquotaEfetivaIBSUF,
                                ValorIBSUF = p.ValorIBSUF,
                                PercentualIBSMunicipio = p.PercentualIBSMunicipio,
                                PercentualAliquotaEfetivaIBSMunicipio = p.PercentualAliquotaEfetivaIBSMunicipio,
                                ValorIBSMunicipio = p.ValorIBSMunicipio,
                                PercentualDiferimentoCBS = p.PercentualDiferimentoCBS,
                                ValorDiferimentoCBS = p.ValorDiferimentoCBS,
                                PercentualDiferimentoIBSUF = p.PercentualDiferimentoIBSUF,
                                ValorDiferimentoIBSUF = p.ValorDiferimentoIBSUF,
                                PercentualDiferimentoIBSMunicipio = p.PercentualDiferimentoIBSMunicipio,
                                ValorDiferimentoIBSMunicipio = p.ValorDiferimentoIBSMunicipio,
                                ValorTotal = p.ValorTotal
                            }))
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // This also covers failures before the inner call, such as opening the context,
                // and failures while building the item cursor.
                resultado = ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }
            return resultado;
        }

        /// <summary>
        /// Success payload assigned to resultado.Resultado: six non-nullable totals plus the items
        /// wrapped in a CursorFox.
        /// </summary>
        private record CBSIBS
        {
            public decimal ValorTotalCBS { get; set; }
            public decimal ValorTotalIBSUF { get; set; }
            public decimal ValorTotalIBSMunicipio { get; set; }
            public decimal ValorTotalDiferimentoCBS { get; set; }
            public decimal ValorTotalDiferimentoIBSUF { get; set; }
            public decimal ValorTotalDiferimentoIBSMunicipio { get; set; }
            public CursorFox Itens { get; set; }
        }

        /// <summary>
        /// One cursor row per item of the inner output. Its decimals stay nullable, so an absent
        /// rate or value reaches the caller as null instead of zero, unlike the totals in CBSIBS.
        /// </summary>
        private record CursorItens
        {
            public string Item { get; set; }
            public string Codigo { get; set; }
            public string Referencia { get; set; }
            public string CodigoFabricante { get; set; }
            public string Descricao { get; set; }
            public string ClassificacaoTributaria { get; set; }
            public string CST { get; set; }
            public decimal? BaseCalculoCBSIBS { get; set; }
            public decimal? PercentualReducaoAliquotaCBS { get; set; }
            public decimal? PercentualCBS { get; set; }
            public decimal? PercentualAliquotaEfetivaCBS { get; set; }
            public decimal? ValorCBS { get; set; }
            public decimal? PercentualReducaoAliquotaIBS { get; set; }
            public decimal? PercentualIBSUF { get; set; }
            public decimal? PercentualAliquotaEfetivaIBSUF { get; set; }
            public decimal? ValorIBSUF { get; set; }
            public decimal? PercentualIBSMunicipio { get; set; }
            public decimal? PercentualAliquotaEfetivaIBSMunicipio { get; set; }
            public decimal? ValorIBSMunicipio { get; set; }
            public decimal? PercentualDiferimentoCBS { get; set; }
            public decimal? ValorDiferimentoCBS { get; set; }
            public decimal? PercentualDiferimentoIBSUF { get; set; }
            public decimal? ValorDiferimentoIBSUF { get; set; }
            public decimal? PercentualDiferimentoIBSMunicipio { get; set; }
            public decimal? ValorDiferimentoIBSMunicipio { get; set; }
            public decimal? ValorTotal { get; set; }
        }
    }
}
