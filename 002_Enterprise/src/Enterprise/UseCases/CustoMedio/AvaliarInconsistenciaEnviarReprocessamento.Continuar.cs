/*
 * Re-checks each rejected average-cost note against its rejection motive, then either reports the
 * note as still inconsistent or releases it for reprocessing. For each note,
 * _AvaliarInconsistencia picks the motive-specific check. A non-empty result blocks sending and
 * feeds _MontarInconsistencia. An empty or null result leads to _AdicionarItensParaRecalculo and
 * to updating the matching rejection rows in place. The database clock is read once before the
 * loop, and a single SaveChanges after the loop writes the tracked rejection changes of all notes
 * together.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.CustoMedio
{
    public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
    {
        /// <summary>
        /// Para cada nota: reavalia a inconsistência do motivo da rejeição (as avaliações _Avaliar* das outras partes da classe).
        /// Se a inconsistência continua (algum item devolvido), a nota volta em Inconsistencias e não é enviada.
        /// Senão, os itens rejeitados vão para a fila de recálculo (LogRecalculoCustoMedioOnline) e as rejeições
        /// passam para a situação "enviado para reprocessamento", com o histórico e o usuário.
        /// </summary>
        private Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD, IValidarNotaDentroPeriodoContabil validarNotaDentroPeriodoContabil)
        {
            // Read once, so every rejection updated and every item queued in this call carries the
            // same timestamp.
            var dataHoraBD = obterDataHoraBD.Executar(dbContext);
            var output = new Output
            {
                ResultadoEnvioReprocessamento = new List<OutputEnvioReprocessamento>(),
                Inconsistencias = new List<OutputInconsistencia>()
            };

            // Notes are handled in input order, and each one adds exactly one entry to
            // ResultadoEnvioReprocessamento, whether it is sent or not.
            foreach (var nota in input.NotasFiscais)
            {
                var itensInconsistentes = _AvaliarInconsistencia(nota, dbContext, validarNotaDentroPeriodoContabil);

                // Enviado is true for null or empty results. A null list makes the lifted
                // comparison false, so the negation is true; Count 0 gives false too. Only a list
                // with at least one item yields false.
                var envio = new OutputEnvioReprocessamento
                {
                    NumeroOrdem = nota.NumeroOrdem,
                    TipoNotaFiscal = nota.TipoNotaFiscal,
                    Situacao = nota.Situacao,
                    CodigoMotivo = nota.CodigoMotivo,
                    Enviado = !(itensInconsistentes?.Count > 0)
                };
                output.ResultadoEnvioReprocessamento.Add(envio);

                // A blocked note keeps its rejections untouched, so they stay in their current
                // situation and can be re-evaluated later.
                if (!envio.Enviado)
                {
                    output.Inconsistencias.Add(_MontarInconsistencia(nota, itensInconsistentes, dbContext));
                    continue;
                }

                // Receives the envio built above, which copies the note's order number, type,
                // situation and motive code.
                _AdicionarItensParaRecalculo(envio, input.Historico, input.UsuarioOid, dataHoraBD, dbContext);

                // Selects only the rejections with this note's exact key: order, type, current
                // situation and motive code. Rejections of the same note under other motives are
                // not changed.
                var rejeicoes = dbContext.RejeicoesCustoOnline
                    .Where(p => p.NumeroOrdem == nota.NumeroOrdem)
                    .Where(p => p.Tipo == nota.TipoNotaFiscal)
                    .Where(p => p.Situacao == nota.Situacao)
                    .Where(p => p.CodigoMotivo == (int)nota.CodigoMotivo)
                    .ToList();

                foreach (var rejeicao in rejeicoes)
                {
                    rejeicao.Situacao = SituacaoRejeicaoCustoOnline.EnviadoParaReprocessamento;
                    rejeicao.Historico = input.Historico;
                    rejeicao.UsuarioOid = input.UsuarioOid;
                    rejeicao.Data = dataHoraBD;
                }
            }

            // Runs even when every note was blocked, in which case no rejection changes are
            // pending from this loop.
            dbContext.SaveChanges();
            return output;
        }

        /// <summary>Escolhe a avaliação do motivo da rejeição; nulo ou vazio = inconsistência resolvida.</summary>
        private List<OutputInconsistenciaItem> _AvaliarInconsistencia(InputItem nota, EnterpriseDBContext dbContext, IValidarNotaDentroPeriodoContabil validarNotaDentroPeriodoContabil)
        {
            // Any motive code not listed falls to null, which counts as resolved, so such notes
            // are sent. Only the accounting-period check receives the note type and the period
            // validator, and one check takes no arguments.
            return nota.CodigoMotivo switch
            {
                CodigoMotivoRejeicaoCustoMedio.ForaPeriodoContabil => _AvaliarForaPeriodoContabil(nota.NumeroOrdem, nota.TipoNotaFiscal, nota.Situacao, dbContext, validarNotaDentroPeriodoContabil),
                CodigoMotivoRejeicaoCustoMedio.EntradaSemFatorConversao => _AvaliarEntradaSemFatorDeConversao(nota.NumeroOrdem, nota.Situacao, dbContext),
                CodigoMotivoRejeicaoCustoMedio.EntradaValorIcmsNegativo => _AvaliarEntradaValorIcmsNegativo(nota.NumeroOrdem, nota.Situacao, dbContext),
                CodigoMotivoRejeicaoCustoMedio.DevolucaoVendaSemCustoNotaOriginal => _AvaliarDevolucaoVendaSemCustoNotaOriginal(nota.NumeroOrdem, nota.Situacao, dbContext),
                CodigoMotivoRejeicaoCustoMedio.DevolucaoCompraSemCustoNotaOriginal => _AvaliarDevolucaoCompraSemCustoNotaOriginal(nota.NumeroOrdem, nota.Situacao, dbContext),
                CodigoMotivoRejeicaoCustoMedio.EntradaComPrecoZerado => _AvaliarEntradaComPrecoZerado(nota.NumeroOrdem, nota.Situacao, dbContext),
                CodigoMotivoRejeicaoCustoMedio.EntradaSemProcessamentoPisCofins => _AvaliarEntradaSemProcessamentoPisCofins(nota.NumeroOrdem, nota.Situacao, dbContext),
                CodigoMotivoRejeicaoCustoMedio.NotaNaoDetectadaProcessadaRotinaCalculo => _AvaliarNotaNaoDetectadaProcessadaRotinaCalculo(),
                CodigoMotivoRejeicaoCustoMedio.SaidaQuantidadeAcimaSaldo => _AvaliarSaidaQuantidadeAcimaSaldo(nota.NumeroOrdem, nota.Situacao, dbContext),
                CodigoMotivoRejeicaoCustoMedio.SaidaProdutoSemCusto => _AvaliarSaidaProdutoSemCusto(nota.NumeroOrdem, nota.Situacao, dbContext),
                CodigoMotivoRejeicaoCustoMedio.DevolucaoCompraQuantidadeDevolvidaMaiorSaldo => _AvaliarDevolucaoCompraQuantidadeDevolvidaMaiorSaldo(nota.NumeroOrdem, nota.Situacao, dbContext),
                CodigoMotivoRejeicaoCustoMedio.EntradaManutencaoCustoCorrenteZerado => _AvaliarEntradaManutencaoCustoCorrenteZerado(nota.NumeroOrdem, nota.Situacao, dbContext),
                CodigoMotivoRejeicaoCustoMedio.EntradaNotaSaldoAnteriorNegativo => _AvaliarEntradaNotaSaldoAnteriorNegativo(nota.NumeroOrdem, nota.Situacao, dbContext),
                _ => null
            };
        }

        private static OutputInconsistencia _MontarInconsistencia(InputItem nota, List<OutputInconsistenciaItem> itens, EnterpriseDBContext dbContext)
        {
            // Type "E" reads entry notes; any other value reads exit notes. The anonymous
            // projection becomes a tuple only after AsEnumerable, because C# forbids tuple
            // literals inside expression trees. When no note matches, FirstOrDefault yields (null,
            // null).
            var (numeroNota, serie) = nota.TipoNotaFiscal == "E"
                ? dbContext.NotasFiscaisEntradas.AsNoTracking().Where(p => p.NumeroOrdem == nota.NumeroOrdem).Select(p => new { p.NumeroNota, p.Serie }).AsEnumerable().Select(p => (p.NumeroNota, p.Serie)).FirstOrDefault()
                : dbContext.NotasFiscaisSaidas.AsNoTracking().Where(p => p.NumeroOrdem == nota.NumeroOrdem).Select(p => new { p.NumeroNota, p.Serie }).AsEnumerable().Select(p => (p.NumeroNota, p.Serie)).FirstOrDefault();

            // The motive text is looked up using the enum's integer value as Id. It is null when
            // that Id has no row, and that null is passed on to _DefinirTextoMotivo.
            var motivo = dbContext.MotivosRejeicaoCustoMedio.AsNoTracking().Where(p => p.Id == (int)nota.CodigoMotivo).Select(p => p.Motivo).FirstOrDefault();

            // NotaFiscal is null when no note was found. Otherwise it is the trimmed number plus
            // "/" plus the series, e.g. number " 123" and series "1" give "123/1".
            return new OutputInconsistencia
            {
                NumeroOrdem = nota.NumeroOrdem,
                NumeroNota = numeroNota,
                Serie = serie,
                NotaFiscal = numeroNota == null ? null : numeroNota.Trim() + "/" + serie,
                TipoNotaFiscal = nota.TipoNotaFiscal,
                CodigoMotivo = nota.CodigoMotivo,
                Motivo = _DefinirTextoMotivo(nota.CodigoMotivo, motivo?.TrimEnd()),
                Itens = itens
            };
        }
    }
}
