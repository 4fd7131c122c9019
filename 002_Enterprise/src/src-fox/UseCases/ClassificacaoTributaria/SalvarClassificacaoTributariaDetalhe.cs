/*
 * Saves one detail row of a tax classification, identified by id and classification code. The row
 * holds CBS and IBS reduction percentages and a validity period. It runs the core
 * SalvarClassificacaoTributariaDetalhe use case and returns only that use case's status and error.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases;
using Enterprise.UseCases.ClassificacaoTributaria;

namespace Enterprise.Fox.UseCases.ClassificacaoTributaria
{
    public class SalvarClassificacaoTributariaDetalhe
    {
        public ResultadoOperacaoFox Executar(int id
                                            , string codigo
                                            , double percentualReducaoCBS
                                            , double percentualReducaoIBS
                                            , DateTime? dataInicioVigencia
                                            , DateTime? dataFimVigencia
                                            , int usuarioOID)
        {
            try
            {
                var resEnterpriseDBContext = new ObterDBContext().Obter();
                var resTransactionContext = new TransactionContext();

                // The percentages arrive as double and are cast to decimal. A NaN, an infinity or
                // a value beyond decimal's range makes the cast throw OverflowException, which the
                // catch turns into an exception result. Null validity dates are passed on as null.
                var input = new SalvarClassificacaoTributariaDetalheInput
                {
                    Id = id,
                    Codigo = codigo,
                    PercentualReducaoCBS = (decimal)percentualReducaoCBS,
                    PercentualReducaoIBS = (decimal)percentualReducaoIBS,
                    DataInicioVigencia = dataInicioVigencia,
                    DataFimVigencia = dataFimVigencia,
                    UsuarioOid = usuarioOID
                };


                var salvarClassificacaoTributariaDetalhe = new Enterprise.UseCases.ClassificacaoTributaria.SalvarClassificacaoTributariaDetalhe();
                var resultado = salvarClassificacaoTributariaDetalhe.Executar(input, resEnterpriseDBContext, resTransactionContext);
                return new ResultadoOperacaoFox
                {
                    Status = resultado.Status,
                    Erro = resultado.Erro
                };
            }
            catch (Exception e)
            {
                return ResultadoOperacaoFox.ObterResultadoExcecao(e);
            }
        }
    }
}
