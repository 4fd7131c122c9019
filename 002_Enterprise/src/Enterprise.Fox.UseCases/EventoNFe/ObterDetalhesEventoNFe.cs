/*
 * Adapts the shared Enterprise.UseCases.EventoNFe.ObterDetalhesEventoNFe use case for callers that
 * expect a ResultadoOperacaoFox. Executar opens a database context chosen by testeUnitario and
 * builds the use case input from its own arguments. It then runs the use case and flattens each
 * returned item into a CursorDetalhes row, which CursorFox.ConverterListaParaCursorFox turns into
 * the result. Status and error are copied from the use case on every normal return, but rows are
 * built only on success. Any exception raised along the way is caught and returned as a
 * ResultadoOperacaoFox instead of propagating.
 */
using Enterprise.DB;
using Enterprise.UseCases.Usuario;
using Enterprise.UseCases.EventoNFe;
using System;
using System.Linq;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.EventoNFe
{
    public class ObterDetalhesEventoNFe
    {
        /// <summary>
        /// The id is typed as object so that a database DBNull can be passed in directly;
        /// numeroOrdem and usuarioOid go to the use case unchanged.
        /// </summary>
        public ResultadoOperacaoFox Executar(TipoEventoNotaFiscalEletronica eventoOid, object id, int numeroOrdem, int usuarioOid, bool testeUnitario)
        {
            try
            {
                // The context is disposed when this block exits, which happens before the result
                // reaches the caller on either the success or the failure path.
                using (EnterpriseDBContext dbContext = new ObterDBContext().Obter(testeUnitario))
                {
                    Enterprise.UseCases.EventoNFe.ObterDetalhesEventoNFe useCase = new Enterprise.UseCases.EventoNFe.ObterDetalhesEventoNFe();
                    // Only DBNull maps Id to null; anything else goes through Convert.ToInt32, so
                    // a C# null becomes 0 and a non-numeric value throws into the catch below.
                    Enterprise.UseCases.EventoNFe.ObterDetalhesEventoNFe.Input input = new Enterprise.UseCases.EventoNFe.ObterDetalhesEventoNFe.Input()
                    {
                        EventoOid = eventoOid,
                        Id = !(id is DBNull) ? Convert.ToInt32(id) : null,
                        NumeroOrdem = numeroOrdem,
                        UsuarioOid = usuarioOid
                    };

                    // A new ObterDadosUsuario is handed to the use case as its user-data
                    // dependency on each call.
                    ResultadoOperacao<Enterprise.UseCases.EventoNFe.ObterDetalhesEventoNFe.Output> resultado = useCase.Executar(input, dbContext, new ObterDadosUsuario());

                    // Status and Erro are copied for every outcome, so a failed use case result
                    // still reaches the caller with its error text and a default Resultado.
                    ResultadoOperacaoFox resultadoOperacao = new ResultadoOperacaoFox()
                    {
                        Status = resultado.Status,
                        Erro = resultado.Erro
                    };

                    // Items are read only on SUCESSO, so a failed result never has its Resultado
                    // dereferenced here.
                    if (resultado.Status == StatusOperacao.SUCESSO)
                    {
                        // Selecionado is 0 only when the event is not
                        // AtualizacaoDataPrevisaoEntrega and DetalheId is null or at most 0; for
                        // example, a null DetalheId gives 0, DetalheId 5 gives 1, and any row of
                        // AtualizacaoDataPrevisaoEntrega gives 1. NotaFiscalSerie appends "/" and
                        // Serie only when Serie is not blank, so "123" with "1" gives "123/1", and
                        // "123" with an empty Serie stays "123". SelecioneNotaSaidaUsoConsumo is 1
                        // exactly when NumeroOrdemNotaReferenciada has a value.
                        resultadoOperacao.Resultado = CursorFox.ConverterListaParaCursorFox(
                            resultado.Resultado.Itens.Select(p => new CursorDetalhes()
                            {
                                EventoId = p.EventoId,
                                DetalheId = p.DetalheId,
                                IdentificadorTemporario = p.IdentificadorTemporario,
                                Selecionado = eventoOid != TipoEventoNotaFiscalEletronica.AtualizacaoDataPrevisaoEntrega
                                                && (!p.DetalheId.HasValue || p.DetalheId.Value <= 0)
                                                ? 0
                                                : 1,
                                NumeroOrdem = p.NumeroOrdem,
                                NotaFiscalSerie = p.NumeroNotaFiscal + (!string.IsNullOrWhiteSpace(p.Serie) ? "/" + p.Serie : string.Empty),
                                DataEmissao = p.DataEmissao,
                                DataSaida = p.DataSaida,
                                Destinatario = p.Destinatario,
                                Transportadora = p.Transportadora,
                                DataPrevisaoEntregaAtual = p.DataPrevisaoEntregaAtual,
                                DataPrevisaoEntregaNova = p.DataPrevisaoEntregaNova,
                                DataChegada = p.DataChegada,
                                RazaoSocialFornecedor = p.RazaoSocialFornecedor,
                                Item = p.Item,
                                Codigo = p.CodigoProduto,
                                Referencia = p.Referencia,
                                Produto = p.DescricaoProduto,
                                QtdeNotaFiscal = p.QuantidadeNotaFiscal,
                                UnidadeNotaFiscal = p.UnidadeNotaFiscal,
                                ValorCBSNotaFiscal = p.ValorCBSNotaFiscal,
                                ValorIBSNotaFiscal = p.ValorIBSNotaFiscal,
                                QtdeDetalhe = p.QuantidadeDetalhe,
                                UnidadeDetalhe = p.UnidadeDetalhe,
                                ValorCBSDetalhe = p.ValorCBSDetalhe,
                                ValorIBSDetalhe = p.ValorIBSDetalhe,
                                UnidadeProduto = p.UnidadeProduto,
                                FatorConversaoUnidade = p.FatorConversaoUnidade,
                                SelecioneNotaSaidaUsoConsumo = p.NumeroOrdemNotaReferenciada.HasValue ? 1 : 0,
                                NumeroOrdemNotaReferenciada = p.NumeroOrdemNotaReferenciada,
                                ChaveAcessoNotaReferenciada = p.ChaveAcessoNotaReferenciada,
                                ItemNotaReferenciada = p.ItemNotaReferenciada,
                                AtivoImobilizado = p.AtivoImobilizado,
                                UnidadeDetalheAnterior = p.UnidadeDetalhe
                            })
                            );
                    }

                    return resultadoOperacao;
                }
            }
            catch (Exception excecao)
            {
                // Exceptions from building the context, running the use case or converting the
                // rows all end here, so Executar does not throw them to its caller.
                return ResultadoOperacaoFox.ObterResultadoExcecao(excecao);
            }
        }

        /// <summary>
        /// A private flat row shape handed to CursorFox.ConverterListaParaCursorFox; its flags are
        /// ints set to 0 or 1 rather than bools.
        /// </summary>
        record CursorDetalhes
        {
            public int? EventoId { get; set; }
            public int? DetalheId { get; set; }
            public string IdentificadorTemporario { get; set; }
            public int Selecionado { get; set; }
            public int NumeroOrdem { get; set; }
            public string NotaFiscalSerie { get; set; }
            public DateTime? DataEmissao { get; set; }
            public DateTime? DataSaida { get; set; }
            public string Destinatario { get; set; }
            public string Transportadora { get; set; }
            public DateTime? DataPrevisaoEntregaAtual { get; set; }
            public DateTime? DataPrevisaoEntregaNova { get; set; }
            public DateTime? DataChegada { get; set; }
            public string RazaoSocialFornecedor { get; set; }
            public string Item { get; set; }
            public string Codigo { get; set; }
            public string Referencia { get; set; }
            public string Produto { get; set; }
            public decimal? QtdeNotaFiscal { get; set; }
            public string UnidadeNotaFiscal { get; set; }
            public decimal? ValorCBSNotaFiscal { get; set; }
            public decimal? ValorIBSNotaFiscal { get; set; }
            public decimal? QtdeDetalhe { get; set; }
            public string UnidadeDetalhe { get; set; }
            public decimal? ValorCBSDetalhe { get; set; }
            public decimal? ValorIBSDetalhe { get; set; }
            public string UnidadeProduto { get; set; }
            public decimal? FatorConversaoUnidade { get; set; }
            public int SelecioneNotaSaidaUsoConsumo { get; set; }
            public int? NumeroOrdemNotaReferenciada { get; set; }
            public string ChaveAcessoNotaReferenciada { get; set; }
            public string ItemNotaReferenciada { get; set; }
            public bool? AtivoImobilizado { get; set; }
            /// <summary>
            /// Built with the same value as UnidadeDetalhe, so both hold the loaded unit when the
            /// row is created.
            /// </summary>
            public string UnidadeDetalheAnterior { get; set; }
        }
    }
}
