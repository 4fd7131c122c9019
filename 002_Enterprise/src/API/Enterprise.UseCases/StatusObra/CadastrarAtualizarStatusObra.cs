/*
 * Creates a work-status record or updates an existing one inside a transaction. Executar opens the
 * transaction, runs the validation pipeline, and then either saves the data or builds an error
 * result with code E000A that carries the validation message. The transaction is committed on both
 * the valid and the invalid path; only an exception causes a rollback and a conversion through
 * ObterResultadoOperacaoParaExcecao. Update mode means Id is greater than zero, and the validation
 * and save methods each work this out from the same input.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;

namespace Enterprise.UseCases.StatusObra;

public class CadastrarAtualizarStatusObra
{
    public ResultadoOperacao<CadastrarAtualizarStatusObraOutput> Executar(CadastrarAtualizarStatusObraInput dados, DB.EnterpriseDBContext dBContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dBContext);

            var resultadoValidacao = _ExecutarValidacoes(dados, dBContext);

            ResultadoOperacao<CadastrarAtualizarStatusObraOutput> resultadoOperacao;

            if (resultadoValidacao.DadosValidos)
            {
                resultadoOperacao = _SalvarNoBanco(dados, dBContext);
            }
            else
            {
                resultadoOperacao = new ResultadoOperacao<CadastrarAtualizarStatusObraOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
                    }
                };
            }
            // Commit also runs after a failed validation, which is harmless because that path only
            // read data.
            transactionContext.Commit();

            return resultadoOperacao;
        }
        catch (Exception e)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<CadastrarAtualizarStatusObraOutput>.Obter(e);
        }
    }

    public Validacoes.ResultadoValidacao<CadastrarAtualizarStatusObraInput> _ExecutarValidacoes(CadastrarAtualizarStatusObraInput dados, DB.EnterpriseDBContext dBContext)
    {
        // A null Id counts as creation because null > 0 is false: Id null or 0 creates, and Id 7
        // updates record 7.
        bool estaAtualizando = dados.Id > 0;

        // The first two rules only apply when updating. The name rule leaves out the record's own
        // Id, so updating record 7 without renaming it still passes. The length rule accepts up to
        // 254 characters: 254 passes and 255 fails.
        return new Validacoes.PipelineValidacoes<CadastrarAtualizarStatusObraInput>(dados)
            .Adicionar(_ => { return !estaAtualizando || (dBContext.StatusObras.Where(x => x.Id == Convert.ToInt32(dados.Id)).SingleOrDefault()) != null; },
                $"Status Obra de Id [{dados.Id}] não encontrado ou inativo.")
            .Adicionar(_ => { return !estaAtualizando || (dBContext.RelacionamentosObrasStatus.Where(x => x.StatusId == Convert.ToInt32(dados.Id)).Count()) == 0; },
                $"Não é possível alterar Status Obra de Id [{dados.Id}], pois ele já está vinculado a uma obra.")
            .Adicionar(_ => { return (dBContext.StatusObras.Where(s => s.Nome == dados.Nome && s.Id != dados.Id).SingleOrDefault()) == null; },
                $"Já existe um status de obra com o nome {dados.Nome}")
            .Adicionar(_ => { return !string.IsNullOrWhiteSpace(dados.Nome); },
                $"Campo 'Nome' do Status Obra não pode ser vazio.")
            .Adicionar(_ => { return dados.Nome.Length < 255; },
                $"Campo 'Nome' do Status Obra pode ter no máximo 254 caracteres.")
            .Executar();
    }

    public ResultadoOperacao<CadastrarAtualizarStatusObraOutput> _SalvarNoBanco(CadastrarAtualizarStatusObraInput dados, DB.EnterpriseDBContext dBContext)
    {
        bool estaAtualizando = dados.Id > 0;
        // In update mode the record is loaded again, and the null-forgiving operator relies on the
        // existence rule having passed earlier in the same call.
        Models.StatusObra statusObra = !estaAtualizando ? new Models.StatusObra() : dBContext.StatusObras.Where(x => x.Id == dados.Id).SingleOrDefault()!;
        statusObra.Nome = dados.Nome;
        statusObra.Inativo = dados.Inativo;

        dBContext.SaveOrUpdateEntity(statusObra);

        // The output holds the entity instance that was just saved, not a copy.
        return new ResultadoOperacao<CadastrarAtualizarStatusObraOutput>
        {
            Resultado = new CadastrarAtualizarStatusObraOutput { StatusObra = statusObra },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }
}
