/*
 * Validates a note number and branch, then turns the note's simplified DANFE data into ZPL label
 * text for a Zebra printer. Executar first runs a validation pipeline that checks the input and
 * queries the database. It then loads DanfeSimplificadoDataSet and maps each dataset row to one
 * MontadorZplDanfeSimplificado.Linha. MontarEtiquetas builds the ZPL from that list and reports
 * how many labels it produced. The result carries the ZPL string, its UTF-8 bytes and that label
 * count, and any exception comes back as a failed ResultadoOperacao instead of being thrown.
 */
using System.Collections.Generic;
using System.Linq;
using Enterprise.Datasets.Danfe;
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MonitorImpressaoDanfe
{
    public class GerarDanfeSimplificadoZebra
    {
        /// <summary>
        /// When ProtocoloFormatado is not blank, it replaces the protocol from every dataset row.
        /// CasasDecimaisQuantidade goes only to the dataset, and LogotipoZpl goes unchanged to the
        /// ZPL assembler.
        /// </summary>
        public record Input
        {
            public int NumOrd { get; set; }
            public int FilialOid { get; set; }
            public int CasasDecimaisQuantidade { get; set; }
            public string ProtocoloFormatado { get; set; }
            public string LogotipoZpl { get; set; }
        }

        /// <summary>
        /// Bytes is the UTF-8 encoding of Zpl without a byte order mark, and QuantidadeEtiquetas is
        /// the count MontarEtiquetas returns through its out parameter.
        /// </summary>
        public record Output
        {
            public string Zpl { get; set; }
            public byte[] Bytes { get; set; }
            public int QuantidadeEtiquetas { get; set; }
        }

        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                // Validation runs before the dataset is loaded, so an invalid or unknown note
                // returns a validation failure without building any labels.
                var validacao = _ExecutarValidacoes(input, dbContext);
                if (!validacao.DadosValidos)
                {
                    return ErrosMonitorImpressaoDanfe.FalhaDeValidacao<Output, Input>(validacao);
                }

                return _ContinuarAposValidacoes(input, dbContext);
            }
            catch (System.Exception exc)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(exc);
            }
        }

        public ResultadoValidacao<Input> _ExecutarValidacoes(
            Input input,
            EnterpriseDBContext dbContext)
        {
            // The null rule comes first because every later rule reads p's properties or uses
            // p.NumOrd in a database query. Two rules share code E0020, one for a missing note and
            // one for a note without DANFE data, and E0024 rejects a note whose DANFE has no
            // items.
            return new PipelineValidacoes<Input>(input)
                .Adicionar(
                    p => p is not null,
                    ErrosMonitorImpressaoDanfe.DadosDeEntradaNaoInformados,
                    null)
                .Adicionar(
                    p => p.NumOrd > 0,
                    ErrosMonitorImpressaoDanfe.NumOrdInvalido,
                    null)
                .Adicionar(
                    p => p.FilialOid > 0,
                    ErrosMonitorImpressaoDanfe.FilialNaoInformada,
                    null)
                .Adicionar(
                    p => ConsultasDanfe.NotaExiste(dbContext, p.NumOrd),
                    p => ErrosMonitorImpressaoDanfe.Mensagem("E0020", ("%mensagem", ErrosMonitorImpressaoDanfe.NotaNaoExisteEmSaidaNemEntrada(p.NumOrd))),
                    "E0020")
                .Adicionar(
                    p => ConsultasDanfe.ContarDadosDaNota(dbContext, p.NumOrd) > 0,
                    p => ErrosMonitorImpressaoDanfe.Mensagem("E0020", ("%mensagem", ErrosMonitorImpressaoDanfe.NotaSemDadosDeDanfe(p.NumOrd))),
                    "E0020")
                .Adicionar(
                    p => ConsultasDanfe.ContarItensDoDanfe(dbContext, p.NumOrd) > 0,
                    p => ErrosMonitorImpressaoDanfe.Mensagem("E0024", ("%mensagem", $"A nota {p.NumOrd} não tem itens no DANFE.")),
                    "E0024")
                .Executar();
        }

        static ResultadoOperacao<Output> _ContinuarAposValidacoes(
            Input input,
            EnterpriseDBContext dbContext)
        {
            var dsRes = new DanfeSimplificadoDataSet(
                dbContext,
                input.NumOrd,
                input.FilialOid,
                input.CasasDecimaisQuantidade,
                null).Carregar();
            // A failed dataset load returns the dataset's own error unchanged.
            if (dsRes.Status != StatusOperacao.SUCESSO)
            {
                return ResultadoOperacao<Output>.Falha(dsRes.Erro);
            }

            var ds = dsRes.Resultado;
            var totalLinhas = ds.Count();
            // This check is needed even after validation, because the dataset is loaded with the
            // branch and decimal settings and could still be empty. The later read of linhas[0]
            // requires at least one row.
            if (totalLinhas == 0)
            {
                return ErrosMonitorImpressaoDanfe.Falha<Output>(
                    "E0020",
                    ErrosMonitorImpressaoDanfe.Mensagem("E0020", ("%mensagem", ErrosMonitorImpressaoDanfe.NotaSemDadosDeDanfe(input.NumOrd))));
            }

            var pedido = ConsultasDanfe.ObterNumeroDoPedido(dbContext, input.NumOrd);
            // The order number is truncated, not rounded, so 1234.7 becomes "1234". Zero or a
            // negative value becomes "0", and the pedido > 0 flag below then tells the assembler
            // there is no order.
            var pedidoFormatado = pedido > 0 ? System.Math.Truncate(pedido).ToString() : "0";

            var linhas = new List<MontadorZplDanfeSimplificado.Linha>();
            // Row i of the dataset is read from every column with GetBySeqIndex(i), so all columns
            // must line up by sequential index.
            for (int i = 0; i < totalLinhas; i++)
            {
                // TipoNota keeps "1" and maps every other value, including null, to "2".
                linhas.Add(new MontadorZplDanfeSimplificado.Linha
                {
                    ChaveAcesso = ds.CodigoBarras.GetBySeqIndex(i),
                    Protocolo = string.IsNullOrWhiteSpace(input.ProtocoloFormatado)
                        ? ds.Protocolo.GetBySeqIndex(i)
                        : input.ProtocoloFormatado,
                    NomeEmitente = ds.RazaoSocialEmitente.GetBySeqIndex(i),
                    CnpjEmitente = ds.CnpjEmitente.GetBySeqIndex(i),
                    UfEmitente = ds.UfEmitente.GetBySeqIndex(i),
                    IeEmitente = ds.InscricaoEstadualEmitente.GetBySeqIndex(i),
                    NumeroNota = ds.NumeroDocumentoFiscal.GetBySeqIndex(i),
                    Serie = ds.Serie.GetBySeqIndex(i),
                    TipoNota = ds.TipoDdocumentoFiscal.GetBySeqIndex(i) == "1" ? "1" : "2",
                    DataEmissao = ds.DataHoraEmissao.GetBySeqIndex(i),
                    DataSaida = ds.DataSaida.GetBySeqIndex(i),
                    NomeDestinatario = ds.NomeDestinatario.GetBySeqIndex(i),
                    EnderecoDestinatario = ds.EnderecoDestinatario.GetBySeqIndex(i),
                    CepDestinatario = ds.CepDestinario.GetBySeqIndex(i),
                    BairroDestinatario = ds.BairroDestinario.GetBySeqIndex(i),
                    CidadeDestinatario = ds.MunicipioDestinatario.GetBySeqIndex(i),
                    UfDestinatario = ds.UfDestinatario.GetBySeqIndex(i),
                    CnpjCpfDestinatario = ds.CnpjCpfDestinatario.GetBySeqIndex(i),
                    IeDestinatario = ds.InscricaoEstadualDestinatario.GetBySeqIndex(i),
                    NumeroPedido = pedidoFormatado,
                    Transportadora = ds.NomeTransportadora.GetBySeqIndex(i),
                    TotalNota = _TotalDaNota(ds.ValorNotaFiscal.GetBySeqIndex(i)),
                    Produto = ds.DescricaoProduto.GetBySeqIndex(i),
                    Quantidade = ds.QuantidadeComercializada.GetBySeqIndex(i),
                });
            }

            // Only the first row decides whether product detail is printed, so an empty or null
            // Produto on row 0 turns detail off for all labels.
            var temDetalhe = !string.IsNullOrEmpty(linhas[0].Produto);
            var zpl = MontadorZplDanfeSimplificado.MontarEtiquetas(
                linhas,
                temDetalhe,
                pedido > 0,
                input.LogotipoZpl,
                out var etiquetasGeradas);

            return ResultadoOperacao<Output>.Sucesso(new Output
            {
                Zpl = zpl,
                Bytes = new System.Text.UTF8Encoding(false).GetBytes(zpl),
                QuantidadeEtiquetas = etiquetasGeradas
            });
        }

        /// <summary>Total da nota: "R$" seguido do valor sem o símbolo e sem espaços.</summary>
        private static string _TotalDaNota(string valorFormatadoComoMoeda)
        {
            // For example, "R$ 1.234,56" loses the symbol and every whitespace character,
            // including non-breaking spaces, and becomes "R$1.234,56". A null input or one such as
            // "R$ " leaves nothing, so an empty string is returned instead of a bare "R$".
            var soDigitos = new string(
                (valorFormatadoComoMoeda ?? string.Empty)
                    .Replace("R$", string.Empty)
                    .Where(c => !char.IsWhiteSpace(c))
                    .ToArray());
            return soDigitos.Length > 0 ? "R$" + soDigitos : string.Empty;
        }
    }
}
