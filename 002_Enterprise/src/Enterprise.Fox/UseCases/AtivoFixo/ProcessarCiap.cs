/*
 * Starts CIAP processing for a set of branches and returns at once with a MonitorProgresso the
 * caller can follow. The Input is built synchronously. Task.Run then opens its own DB context and
 * runs the use case with its collaborators. The result is shaped into an Output holding two branch
 * cursors, or into an exception result, and passed to monitorProgresso.Finalizar.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Fox.Attributes;
using Enterprise.Fox.Base;
using Enterprise.UseCases;
using Enterprise.UseCases.AtivoFixo;
using Enterprise.UseCases.Calendario;
using System;
using System.Linq;
using System.Threading.Tasks;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.AtivoFixo
{
    [FoxClass("processarciap")]
    public class ProcessarCiap
    {
        [FoxMethod()]
        public ResultadoOperacaoFox Executar(
            int usuarioOid, 
            ref object filiais, 
            int mes, 
            int ano, 
            bool reprocessar, 
            bool testeUnitario)
        {
            try
            {
                // Built before Task.Run, so a failure converting filiais reaches the outer catch
                // and is returned directly rather than through the monitor.
                var input = new Enterprise.UseCases.AtivoFixo.ProcessarCiap.Input
                {
                    UsuarioOid = usuarioOid,
                    CodigosFiliais = CursorFox.ConverterArrayFoxParaLista<string>(filiais).ToList(),
                    Mes = mes,
                    Ano = ano,
                    Reprocessar = reprocessar
                };

                // Shared between the background task, which reports into it, and the caller, which
                // receives it as Resultado.
                var monitorProgresso = new MonitorProgresso();

                // Not awaited. The context is created and disposed inside the task so that it
                // lives exactly as long as the work that uses it.
                Task.Run(() =>
                {
                    try
                    {
                        using var dbContext = new ObterDBContext().Obter(testeUnitario);

                        var useCase = new Enterprise.UseCases.AtivoFixo.ProcessarCiap();

                        // Collaborators are passed explicitly, with the same monitorProgresso the
                        // caller holds.
                        var resultadoOperacao = useCase.Executar(input, dbContext, new TransactionContext(),
                            new ApurarValoresCiap(), new ObterQueryNotasFiscaisApuracaoCiap(), new ObterUltimoDiaUtilMes(), monitorProgresso, new ObterDataHoraBD());

                        var resultado = new ResultadoOperacaoFox
                        {
                            Status = resultadoOperacao.Status,
                            Erro = resultadoOperacao.Erro
                        };

                        // On failure Resultado stays unset, and only Status and Erro reach the
                        // monitor.
                        if (resultadoOperacao.Status == StatusOperacao.SUCESSO)
                        {
                            resultado.Resultado = new Output()
                            {
                                Processado = resultadoOperacao.Resultado.Processado,
                                FiliaisProcessadas = CursorFox.ConverterListaParaCursorFox<CursorFilial>(resultadoOperacao.Resultado.FiliaisProcessadas.Select(p => new CursorFilial
                                {
                                    Filial = p.CodigoFilial,
                                    Nome = p.Nome
                                })),
                                FiliaisInconsistenciasCadastro = CursorFox.ConverterListaParaCursorFox<CursorFilial>(resultadoOperacao.Resultado.FiliaisInconsistenciasCadastro.Select(p => new CursorFilial
                                {
                                    Filial = p.CodigoFilial,
                                    Nome = p.Nome
                                }))
                            };
                        }

                        // Both paths in the task end in Finalizar, either with the mapped result
                        // or with the exception result.
                        monitorProgresso.Finalizar(resultado);

                    }
                    catch (Exception e)
                    {
                        monitorProgresso.Finalizar(ResultadoOperacaoFox.ObterResultadoExcecao(e));
                    }

                    return;
                });

                // SUCESSO here means only that the work was queued. The real outcome arrives later
                // through monitorProgresso.
                return new ResultadoOperacaoFox
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = monitorProgresso
                };

            }
            catch (Exception e)
            {
                // Reached only by failures before the task starts, such as converting filiais.
                return ResultadoOperacaoFox.ObterResultadoExcecao(e);
            }
        }

        /// <summary>
        /// Payload given to Finalizar on success: the flag plus cursors of processed branches and
        /// of branches with registration inconsistencies.
        /// </summary>
        private record Output
        {
            public bool Processado { get; set; }
            public CursorFox FiliaisProcessadas { get; set; }
            public CursorFox FiliaisInconsistenciasCadastro { get; set; }
        }

        private record CursorFilial
        {
            public string Filial { get; set; }
            public string Nome { get; set; }
        }
    }
}
