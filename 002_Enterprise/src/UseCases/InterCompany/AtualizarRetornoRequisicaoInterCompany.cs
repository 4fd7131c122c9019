/*
 * Records the response of an inter-company scheduling entry and returns the updated entry's
 * fields. Executar first runs _ExecutarValidacoes. If validation fails, it returns an E000A error
 * whose message embeds the pipeline's message, and nothing is written. Otherwise
 * _AtualizarAgendamentoInterCompany loads the entry by Uid, stamps the processing time, sets the
 * response and status, and saves them. Executar then copies the entry into the output. Any
 * exception rolls back the supplied transaction context and is converted into an error result.
 */
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.InterCompany;

public class AtualizarRetornoRequisicaoInterCompany : BaseCasoUsoIntercompany<AtualizarRetornoRequisicaoInterCompanyOutput>
{
    public ResultadoOperacao<AtualizarRetornoRequisicaoInterCompanyOutput> Executar(AtualizarRetornoRequisicaoInterCompanyInput dados, DB.EnterpriseDBContext dbContext
        , DB.TransactionContext.ITransactionContext transactionContext)
    {
        try
        {
            var resultadoValidacao = _ExecutarValidacoes(dados, dbContext);

            if (!resultadoValidacao.DadosValidos)
            {
                return new ResultadoOperacao<AtualizarRetornoRequisicaoInterCompanyOutput>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { 
                            { "%mensagem", resultadoValidacao.Mensagem }
                        })
                    }
                };
            }

            // Validation has already confirmed a row with this Uid exists, so the lookup inside
            // the update is expected to find it.
            var agendamentoIntercompany = _AtualizarAgendamentoInterCompany(dados, dbContext);

            var output = new AtualizarRetornoRequisicaoInterCompanyOutput()
            {
                Uid = agendamentoIntercompany.Uid,
                OidUsuario = agendamentoIntercompany.UsuarioOid,
                CriadoEM = agendamentoIntercompany.CriadoEm,
                ProcessadoEM = agendamentoIntercompany.ProcessadoEm,
                Requisicao = agendamentoIntercompany.Requisicao,
                PayloadRequisicao = agendamentoIntercompany.PayloadRequisicao,
                RetornoRequisicao = agendamentoIntercompany.RetornoRequisicao,
                Status = agendamentoIntercompany.Status
            };

            return new ResultadoOperacao<AtualizarRetornoRequisicaoInterCompanyOutput>()
            {
                Resultado = output,
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };

        }
        catch (Exception exc)
        {
            // Only the exception path touches the transaction context; the success path neither
            // commits nor rolls it back, so committing is left to the caller.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<AtualizarRetornoRequisicaoInterCompanyOutput>.Obter(exc, exc.Message);
        }
    }

    public ResultadoValidacao<AtualizarRetornoRequisicaoInterCompanyInput> _ExecutarValidacoes(AtualizarRetornoRequisicaoInterCompanyInput dados, DB.EnterpriseDBContext dbContext)
    {
        var pipeline = new PipelineValidacoes<AtualizarRetornoRequisicaoInterCompanyInput>(dados);
        // An empty or null response is allowed only when the new status is RetiradoDaFila. For
        // example, RetiradoDaFila with null passes, while any other status with "" fails.
        pipeline.Adicionar(_ => !string.IsNullOrEmpty(dados.RetornoRequisicao) || dados.Status == AgendamentoIntercompanyStatus.RetiradoDaFila, _ => $"RetornoRequisicao não pode ser nulo ou vazio.");
        // Rejects integers cast to the enum that match no declared member.
        pipeline.Adicionar(_ => Enum.IsDefined(typeof(AgendamentoIntercompanyStatus), dados.Status), _ => $"Status inválido.");
        // An entry cannot be moved back to NaFilaDeProcessamento through this use case.
        pipeline.Adicionar(_ => dados.Status != AgendamentoIntercompanyStatus.NaFilaDeProcessamento, _ => $"Não pode alterar para Status 0 - NaFilaDeProcessamento.");
        // This check queries the database for the Uid; the update later loads the same row again.
        pipeline.Adicionar(_ => dbContext.AgendamentosIntercompany.FirstOrDefault(x => x.Uid == dados.Uid) != null, _ => $"UID {dados.Uid} do agendamento não foi encontrado.");
        return pipeline.Executar();
    }

    public Models.AgendamentoIntercompany _AtualizarAgendamentoInterCompany(AtualizarRetornoRequisicaoInterCompanyInput dados, DB.EnterpriseDBContext dbContext)
    {
        // First throws if no row matches; that exception is caught in Executar and becomes an
        // error result.
        Models.AgendamentoIntercompany? agendamento = dbContext.AgendamentosIntercompany.First(x => x.Uid == dados.Uid);

        // The processing time is overwritten on every call, so a repeated update replaces the
        // earlier timestamp.
        agendamento.ProcessadoEm = new ObterDataHoraBD().Executar(dbContext);
        agendamento.RetornoRequisicao = dados.RetornoRequisicao;
        agendamento.Status = dados.Status;
        
        // SaveChanges persists the change immediately on this context, independently of the
        // transaction context passed to Executar.
        dbContext.AgendamentosIntercompany.Update(agendamento);
        dbContext.SaveChanges();

        return agendamento;
    }
}
