/*
 * Saves a tax classification from the flat parameters a Fox caller can pass. It maps them into
 * SalvarClassificacaoTributariaInput and runs the core SalvarClassificacaoTributaria use case with
 * a new database context and transaction context. Only Status and Erro are returned, so the caller
 * gets no saved entity back. Any exception becomes an exception result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases;
using Enterprise.UseCases.ClassificacaoTributaria;

namespace Enterprise.Fox.UseCases.ClassificacaoTributaria
{
    public class SalvarClassificacaoTributaria
    {
        /// <summary>
        /// Parameters map one to one onto the input fields. The boolean indicators are copied
        /// unchanged, with indicadorDeEstornoCred going into IndicadorDeEstornoCredito.
        /// </summary>
        public ResultadoOperacaoFox Executar(string operacao
                                            , string codigo
                                            , string codigoSituacaoTributaria
                                            , string nome
                                            , string descricao
                                            , int usuarioOID
                                            , bool indicadorDeRedutorBC
                                            , bool indicadorDeGTribRegular
                                            , bool indicadorDeCredPres
                                            , bool indicadorDeMono
                                            , bool indicadorDeMonoReten
                                            , bool indicadorDeMonoRet
                                            , bool indicadorDeMonoDif
                                            , bool indicadorDeEstornoCred)
        {
            try
            {
                var resEnterpriseDBContext = new ObterDBContext().Obter();
                // A new TransactionContext is created for every call and handed to the use case
                // together with the database context.
                var resTransactionContext = new TransactionContext();

                // Only operacao "I" selects INCLUSAO. Any other value, including null or a
                // lowercase "i", selects ATUALIZACAO.
                var input = new SalvarClassificacaoTributariaInput
                {
                    Operacao = operacao == "I" ? Operacao.INCLUSAO : Operacao.ATUALIZACAO,
                    Codigo = codigo,
                    CodigoSituacaoTributaria = codigoSituacaoTributaria,
                    Nome = nome,
                    Descricao = descricao,
                    UsuarioOid = usuarioOID,
                    IndicadorDeRedutorBC = indicadorDeRedutorBC,
                    IndicadorDeGTribRegular = indicadorDeGTribRegular,
                    IndicadorDeCredPres = indicadorDeCredPres,
                    IndicadorDeMono = indicadorDeMono,
                    IndicadorDeMonoReten = indicadorDeMonoReten,
                    IndicadorDeMonoRet = indicadorDeMonoRet,
                    IndicadorDeMonoDif = indicadorDeMonoDif,
                    IndicadorDeEstornoCredito = indicadorDeEstornoCred
                };


                var salvarClassificacaoTributaria = new Enterprise.UseCases.ClassificacaoTributaria.SalvarClassificacaoTributaria();
                var resultado = salvarClassificacaoTributaria.Executar(input, resEnterpriseDBContext, resTransactionContext);
                // Resultado is left unset; the caller learns the outcome only from Status and
                // Erro.
                return new ResultadoOperacaoFox
                {
                    Status =  resultado.Status,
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
