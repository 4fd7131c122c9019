/*
 * Passes a CIAP id, user id and reprocess flag to the domain EstornarCiap use case, with a fresh
 * TransactionContext and database clock, and reduces its answer to a boolean.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases;
using Enterprise.UseCases.AtivoFixo;
using System;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.AtivoFixo
{
    public class EstornarCiap
    {
        public ResultadoOperacaoFox Executar(int ciapOid, int usuarioOid, bool reprocessar, bool testeUnitario)
        {
            try
            {
                using (var db = new ObterDBContext().Obter(testeUnitario))
                {
                    var useCase = new Enterprise.UseCases.AtivoFixo.EstornarCiap();

                    var input = new Enterprise.UseCases.AtivoFixo.EstornarCiap.Input()
                    {
                        CiapOid = ciapOid,
                        UsuarioOid = usuarioOid,
                        Reprocessar = reprocessar
                    };

                    // Each call creates its own TransactionContext and ObterDataHoraBD for this
                    // run.
                    var res = useCase.Executar(input, db, new TransactionContext(), new ObterDataHoraBD());

                    // Resultado is true only when the status is SUCCESS and Estornado is set; the
                    // && keeps res.Resultado from being read after a failure.
                    return new ResultadoOperacaoFox()
                    {
                        Status = res.Status,
                        Erro = res.Erro,
                        Resultado = res.Status == StatusOperacao.SUCESSO && res.Resultado.Estornado
                    };
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including those from opening the context, come back as a result
                // instead of propagating.
                return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }
        }
    }
}
