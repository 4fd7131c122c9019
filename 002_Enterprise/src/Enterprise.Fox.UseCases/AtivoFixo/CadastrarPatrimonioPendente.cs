/*
 * Starts the registration of pending assets in the background for a Fox caller and returns at
 * once. The result it returns carries a MonitorProgresso through which the caller follows the
 * work. A task opens its own database context, runs the use case with its collaborators and the
 * monitor, then ends the monitor with the final ResultadoOperacaoFox. This happens on success and
 * also on an exception.
 */
using Enterprise.DB;
using Enterprise.UseCases;
using Enterprise.UseCases.AtivoFixo;
using Enterprise.DB.Utils;
using Enterprise.Fox.Base;

namespace Enterprise.Fox.UseCases.AtivoFixo;

public class CadastrarPatrimonioPendente
{
    public ResultadoOperacaoFox Executar(int usuarioOid, ref object filiais, Int32 mes, Int32 ano, bool testeUnitario)
    {
        try
        {
            // The input is built on the calling thread, so a failure while converting the branch
            // array reaches the outer catch and is returned right away.
            Enterprise.UseCases.AtivoFixo.CadastrarPatrimonioPendente.Input input = new Enterprise.UseCases.AtivoFixo.CadastrarPatrimonioPendente.Input()
            {
                UsuarioOid = usuarioOid,
                CodigosFiliais = CursorFox.ConverterArrayFoxParaLista<String>(filiais).ToList(),
                Mes = mes,
                Ano = ano
            };

            MonitorProgresso monitorProgresso = new MonitorProgresso();
            Task.Run(() =>
            {
                try
                {
                    using EnterpriseDBContext db = new ObterDBContext().Obter(testeUnitario);
                    Enterprise.UseCases.AtivoFixo.CadastrarPatrimonioPendente useCase = new Enterprise.UseCases.AtivoFixo.CadastrarPatrimonioPendente();

                    ResultadoOperacao<Enterprise.UseCases.AtivoFixo.CadastrarPatrimonioPendente.Output> resultado = useCase.Executar(input, db, monitorProgresso, new ObterDataHoraBD(), new DefinirPlanoContaContabil(), new DefinirContaPlanoContaContabil(), new DefinirPlanoContaGerencial(), new DefinirContaPlanoContaGerencial(), new DefinirContaCreditoCiap(), new DefinirContaDebitoCiap(), new Enterprise.UseCases.AtivoFixo.VerificarInconsistenciasCadastroAutomaticoPatrimonio());
                    monitorProgresso.Finalizar(new ResultadoOperacaoFox()
                    {
                        Status = resultado.Status,
                        Erro = resultado.Erro,
                        Resultado = resultado.Status == StatusOperacao.SUCESSO && resultado.Resultado.Processado
                    });
                }
                catch (Exception e)
                {
                    monitorProgresso.Finalizar(ResultadoOperacaoFox.ObterResultadoExcecao(e));
                }
            });
            
            // SUCCESS here means only that the work was started; the outcome arrives later through
            // the monitor.
            return new ResultadoOperacaoFox()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = monitorProgresso
            };
        }
        catch (Exception e)
        {
            return ResultadoOperacaoFox.ObterResultadoExcecao(e);
        }
    }
}
