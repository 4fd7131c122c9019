/*
 * Queues average-cost recalculation for notes whose items were rejected, and defines the request
 * and result shapes for that work. _AdicionarItensParaRecalculo collects the distinct rejected
 * items for one order, note type, situation and motive code. It reads the matching entry or exit
 * note items and stages one recalculation log per row in the context. _DefinirTextoMotivo supplies
 * the motive text for output. The records carry the notes to process, the history text and user,
 * and per-note send results plus inconsistencies.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Linq.Expressions;
using System.Transactions;

namespace Enterprise.UseCases.CustoMedio
{
    public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
    {
        private static void _AdicionarItensParaRecalculo(OutputEnvioReprocessamento item, string historico, int usuarioOid, DateTime dataHoraBD, DB.EnterpriseDBContext dbContext)
        {
            // This query is not executed here; EF Core folds it into the Contains filters below as
            // a subquery, so rejection rows and note items are read in one database call.
            var itensRejeicao = dbContext.RejeicoesCustoOnline
                .Where(p => p.NumeroOrdem == item.NumeroOrdem)
                .Where(p => p.Tipo == item.TipoNotaFiscal)
                .Where(p => p.Situacao == item.Situacao)
                .Where(p => p.CodigoMotivo == (int)item.CodigoMotivo)
                .Select(p => p.Item)
                .Distinct();

            List<LogRecalculoCustoMedioOnline> logsRecalculos;

            // Only the exact value "E" selects entry notes; any other value, including null or
            // "e", falls through to exit notes.
            if (item.TipoNotaFiscal == "E")
            {
                // Entry logs take the supplier and the arrival date from the note header.
                logsRecalculos = dbContext.ItensNotasFiscaisEntradas
                    .Where(p => p.NumeroOrdem == item.NumeroOrdem)
                    .Where(p => itensRejeicao.Contains(p.Item))
                    .Select(p => new LogRecalculoCustoMedioOnline()
                    {
                        CodigoFilial = p.Nota.CodigoFilial,
                        NumeroOrdem = p.Nota.NumeroOrdem,
                        NumeroNota = p.Nota.NumeroNota,
                        Serie = p.Nota.Serie,
                        OidFornecedor = p.Nota.OidFornecedor,
                        Data = p.Nota.DataChegada,
                        Tipo = "E",
                        CodigoProduto = p.CodigoProduto,
                        QuantidadeProduto = p.Quantidade,
                        InclusaoManual = false,
                        Historico = historico,
                        UsuarioOid = usuarioOid,
                        CriadoEm = dataHoraBD,
                    })
                    .ToList();
            }
            else
            {
                // Exit logs use the issue date and leave OidFornecedor at its default, since exit
                // notes carry no supplier here.
                logsRecalculos = dbContext.ItensNotasFiscaisSaidas
                    .Where(p => p.NumeroOrdem == item.NumeroOrdem)
                    .Where(p => itensRejeicao.Contains(p.Item))
                    .Select(p => new LogRecalculoCustoMedioOnline()
                    {
                        CodigoFilial = p.Nota.CodigoFilial,
                        NumeroOrdem = p.Nota.NumeroOrdem,
                        NumeroNota = p.Nota.NumeroNota,
                        Serie = p.Nota.Serie,
                        Data = p.Nota.DataEmissao,
                        Tipo = "S",
                        CodigoProduto = p.CodigoProduto,
                        QuantidadeProduto = p.Quantidade,
                        InclusaoManual = false,
                        Historico = historico,
                        UsuarioOid = usuarioOid,
                        CriadoEm = dataHoraBD,
                    })
                    .ToList();
            }

            // AddRange only marks the rows as Added; nothing reaches the database until
            // SaveChanges runs on this same context. An empty list adds nothing.
            dbContext.LogsRecalculosCustoMedioOnline.AddRange(logsRecalculos);
        }

        /// <summary>
        /// Only ForaPeriodoContabil gets a fixed text; every other code returns the given motivo
        /// unchanged, even when it is null.
        /// </summary>
        private static string _DefinirTextoMotivo(CodigoMotivoRejeicaoCustoMedio codigoMotivo, string motivo)
        {
            if (codigoMotivo == CodigoMotivoRejeicaoCustoMedio.ForaPeriodoContabil)
            {
                return "Nota fora do período válido para contabilidade.";
            }

            return motivo;
        }

        /// <summary>
        /// Historico and UsuarioOid are copied onto every log row created for the listed notes.
        /// </summary>
        public record Input
        {
            public List<InputItem> NotasFiscais { get; set; }

            public string Historico { get; set; }

            public int UsuarioOid { get; set; }
        }

        /// <summary>
        /// These four values together select one group of rejection rows, matching the four filters
        /// in _AdicionarItensParaRecalculo.
        /// </summary>
        public record InputItem
        {
            public int NumeroOrdem { get; set; }

            public string TipoNotaFiscal { get; set; }

            public SituacaoRejeicaoCustoOnline Situacao { get; set; }

            public CodigoMotivoRejeicaoCustoMedio CodigoMotivo { get; set; }
        }

        public record Output
        {
            public List<OutputEnvioReprocessamento> ResultadoEnvioReprocessamento { get; set; }

            public List<OutputInconsistencia> Inconsistencias { get; set; }
        }

        /// <summary>
        /// Echoes the four keys of an input note so each result can be matched back to its request.
        /// </summary>
        public record OutputEnvioReprocessamento
        {
            public int NumeroOrdem { get; set; }

            public string TipoNotaFiscal { get; set; }

            public SituacaoRejeicaoCustoOnline Situacao { get; set; }

            public CodigoMotivoRejeicaoCustoMedio CodigoMotivo { get; set; }

            /// <summary>
            /// Tells whether this note group was sent for reprocessing.
            /// </summary>
            public bool Enviado { get; set; }
        }

        public partial record OutputInconsistencia
        {
            public int NumeroOrdem { get; set; }

            public string NumeroNota { get; set; }

            public string Serie { get; set; }

            /// <summary>
            /// NotaFiscal is a separate string from NumeroNota and Serie.
            /// </summary>
            public string NotaFiscal { get; set; }

            public string TipoNotaFiscal { get; set; }

            public CodigoMotivoRejeicaoCustoMedio CodigoMotivo { get; set; }

            /// <summary>
            /// Holds the text chosen by _DefinirTextoMotivo for CodigoMotivo.
            /// </summary>
            public string Motivo { get; set; }

            public List<OutputInconsistenciaItem> Itens { get; set; }
        }
    }
}
