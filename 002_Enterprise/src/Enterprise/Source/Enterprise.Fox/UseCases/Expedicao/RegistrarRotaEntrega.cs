/*
 * Turns a call from Fox into a run of the Expedicao RegistrarRotaEntrega use case and hands the
 * outcome back as a ResultadoOperacaoFox. The comma-separated order numbers are parsed into
 * integers, a database context is opened, and the use case runs with a fresh TransactionContext.
 * Its status, error and result are then copied across unchanged. Any exception, including a bad
 * order number, becomes an exception result instead of reaching Fox.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Expedicao;
using System;
using System.Linq;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.Expedicao
{
    public class RegistrarRotaEntrega
    {
        public ResultadoOperacaoFox Executar(int oidUsuario, string usuario, string numerosOrdem, bool estorno, bool testeUnitario)
        {
            try
            {
                using (EnterpriseDBContext contexto = new ObterDBContext().Obter(testeUnitario))
                {
                    // The global:: prefix is needed because this wrapper has the same name as the
                    // use case it calls.
                    var useCase = new global::Enterprise.UseCases.Expedicao.RegistrarRotaEntrega();
                    var input = new global::Enterprise.UseCases.Expedicao.RegistrarRotaEntrega.Input()
                    {
                        // A null string is treated as empty and gives an empty list. Entries are
                        // trimmed and blank ones dropped, so "12, 15,,7" gives [12, 15, 7]. A
                        // non-numeric entry makes int.Parse throw, which the catch below handles.
                        NumerosOrdem = (numerosOrdem ?? string.Empty).Split(',',StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList(),
                        Estorno = estorno,
                        Usuario = usuario,
                        OidUsuario = oidUsuario
                    };

                    var transactionContext = new TransactionContext();
                    var resultadoOperacao = useCase.Executar(input, contexto, transactionContext);

                    return new ResultadoOperacaoFox()
                    {
                        Status = resultadoOperacao.Status,
                        Erro = resultadoOperacao.Erro,
                        Resultado = resultadoOperacao.Resultado
                    };
                }
            }
            catch (Exception excecao)
            {
                // Parse failures, context creation errors and use case exceptions all end here.
                return ResultadoOperacaoFox.ObterResultadoExcecao(excecao);
            }
        }
    }
}
