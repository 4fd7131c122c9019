/*
 * Creates or updates a construction phase record. Executar opens a transaction on the given
 * context, runs the validation pipeline, and then either saves the entity or builds an E000A error
 * whose message template is filled with the validation message. An Id above zero means update;
 * null, zero or a negative Id means create. Both helper methods derive this the same way and must
 * stay in step. Commit is called on the valid and the invalid path alike.
 */
using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.FaseObra;

public class CadastrarAtualizarFaseObra
{
    public ResultadoOperacao<CadastrarAtualizarFaseObraOutput> Executar(CadastrarAtualizarFaseObraInput dados, EnterpriseDBContext dBContext, ITransactionContext transactionContext)
    {
        // The transaction is begun before validation so that the lookups and the later save run
        // inside the same transaction.
        transactionContext.BeginTransaction(dBContext);
        var validacoes = _ExecutarValidacoes(dados, dBContext);

        var response = validacoes.DadosValidos
            ? _SalvarNoBanco(dados, dBContext)
            : new ResultadoOperacao<CadastrarAtualizarFaseObraOutput>
            {
                Resultado = null,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new()
                    {
                        {"%mensagem", validacoes.Mensagem}
                    })
                }
            };
        transactionContext.Commit();
        return response;
    }

    public ResultadoValidacao<CadastrarAtualizarFaseObraInput> _ExecutarValidacoes(CadastrarAtualizarFaseObraInput dados, EnterpriseDBContext dbContext)
    {
        // Example: Id = 5 gives an update, while Id = null becomes 0 through GetValueOrDefault and
        // gives a create.
        var estaAtualizando = dados.Id.GetValueOrDefault() > 0;

        // When creating, the first two rules pass at once. When updating, the phase must exist and
        // must have no RelacionamentosObrasFases rows. The name check leaves out the record's own
        // Id, so an update can keep its current name, while a name already used by another phase
        // is rejected. Because the length rule is a strict less-than 255, a 254-character name
        // passes and a 255-character one fails.
        var pipeline = new PipelineValidacoes<CadastrarAtualizarFaseObraInput>(dados)
            .Adicionar(
                (_) => !estaAtualizando || dbContext.FasesObras.Where(x => x.Id == Convert.ToInt32(dados.Id)).SingleOrDefault() is not null,
                $"Fase Obra de Id [{dados.Id}] não encontrada ou inativa."
                )
            .Adicionar(
                (_) => !estaAtualizando || dbContext.RelacionamentosObrasFases
                                                .Where(x => x.FaseObraId == dados.Id.Value)
                                                .Count() == 0,
                $"Não é possível alterar Fase Obra de Id [{dados.Id}], pois ela já está vinculada a uma obra."
                )
            .Adicionar(
                (_) => dbContext.FasesObras.Where(f => f.Nome == dados.Nome && f.Id != dados.Id).SingleOrDefault() is null,
                $"Já existe uma fase de obra com o nome " + dados.Nome
                )
            .Adicionar(
                (_) => !string.IsNullOrWhiteSpace(dados.Nome),
                $"Campo 'Nome' da Fase Obra não pode ser vazio."
                )
            .Adicionar(
                (_) => dados.Nome.Length < 255,
                $"Campo 'Nome' da Fase Obra pode ter no máximo 254 caracteres."
                );

        return pipeline.Executar();
    }

    public ResultadoOperacao<CadastrarAtualizarFaseObraOutput> _SalvarNoBanco(CadastrarAtualizarFaseObraInput dados, EnterpriseDBContext dBContext)
    {
        var estaAtualizando = dados.Id.GetValueOrDefault() > 0;
        // For an update the entity is read again by Id. Validation has already required that this
        // Id exists.
        var faseObra = !estaAtualizando
                ? new Enterprise.Models.FaseObra()
                : dBContext.FasesObras.Where(x => x.Id == dados.Id).SingleOrDefault();


        faseObra.Nome = dados.Nome;
        faseObra.Inativo = dados.Inativo;

        dBContext.SaveOrUpdateEntity(faseObra);

        // FaseObra in the output is the same instance that was handed to SaveOrUpdateEntity.
        return new ResultadoOperacao<CadastrarAtualizarFaseObraOutput>
        {
            Resultado = new CadastrarAtualizarFaseObraOutput
            {
                FaseObra = faseObra,
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }
}
