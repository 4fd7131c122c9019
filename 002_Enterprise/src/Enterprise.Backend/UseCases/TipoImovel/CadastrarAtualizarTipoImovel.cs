/*
 * Creates or updates a property type inside a transaction. The validations run first through
 * PipelineValidacoes, and the entity is written only when they pass; otherwise an E000A error
 * carrying the validation message is returned. An Id above zero means update, while a null or zero
 * Id means insert. Any exception rolls the transaction back and is converted into a failed result.
 */
using Enterprise.Validacoes;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.DB.TransactionContext;

namespace Enterprise.UseCases.TipoImovel;

public class CadastrarAtualizarTipoImovel
{
    public ResultadoOperacao<CadastrarAtualizarTipoImovelOutput> Executar(
        CadastrarAtualizarTipoImovelInput dados,
        DB.EnterpriseDBContext dBContext,
        ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dBContext);
            
            var resultadoValidacao = _ExecutarValidacoes(dados, dBContext);
            var resultadoOperacao = resultadoValidacao.DadosValidos
                ? _SalvarNoBanco(dados, dBContext)
                : new ResultadoOperacao<CadastrarAtualizarTipoImovelOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro()
                            .Executar("E000A", new()
                            {
                                {"%mensagem", resultadoValidacao.Mensagem}
                            })
                    }
                };
            
            // Commit runs on both branches, so a validation failure also commits, with nothing
            // written.
            transactionContext.Commit();

            return resultadoOperacao;
        }
        catch (Exception ex)
        {
            // Rollback undoes any partial write from _SalvarNoBanco before the exception is turned
            // into a result.
            transactionContext.Rollback();

            return ObterResultadoOperacaoParaExcecao<CadastrarAtualizarTipoImovelOutput>.Obter(ex);
        }
    }

    public ResultadoValidacao<CadastrarAtualizarTipoImovelInput> _ExecutarValidacoes(
        CadastrarAtualizarTipoImovelInput dados, DB.EnterpriseDBContext dBContext)
    {
        // Id null or 0 gives false, so the input is an insert, while Id 7 gives true, so row 7 is
        // updated.
        var estaAtualizando = dados.Id.GetValueOrDefault() > 0;

        // On update, the row must exist and no Obra may reference it. Nome must be unique among
        // other rows, non-blank and under 255 characters. ValorM2 must not be negative. On insert,
        // a nonzero IdFase must name an existing FaseObra; on update, IdFase is not checked here.
        return new PipelineValidacoes<CadastrarAtualizarTipoImovelInput>(dados)
            .Adicionar(_ => !estaAtualizando || dBContext.TiposImoveis
                    .Where(x => x.Id == Convert.ToInt32(dados.Id))
                    .SingleOrDefault() != null,
                $"Não foi encontrado Tipo Imóvel de Id [{dados.Id}].")
            .Adicionar(_ => !estaAtualizando || dBContext.Obras.Where(x =>
                    x.TipoImovelId == Convert.ToInt32(dados.Id)).Count() == 0,
                $"Não é possível alterar Tipo Imóvel de Id [{dados.Id}], pois ele já está vinculado a uma obra.")
            .Adicionar(_ => dBContext.TiposImoveis
                    .Where(t => t.Nome == dados.Nome && t.Id != dados.Id)
                    .SingleOrDefault() == null,
                "Já existe um tipo de imóvel com o nome " + dados.Nome)
            .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Nome),
                 "Campo 'Nome' do Tipo Imóvel não pode ser vazio.")
            .Adicionar(_ => dados.Nome.Length < 255,
                "Campo 'Nome' do Tipo Imóvel pode ter no máximo 254 caracteres.")
            .Adicionar(_ => dados.ValorM2 >= decimal.Zero,
                "Campo 'Valor M2' deve ser maior ou igual a 0 (zero).")
            .Adicionar(_ => estaAtualizando || dados.IdFase == 0 ||  (dBContext.FasesObras
                    .Where(o => o.Id == Convert.ToInt32(dados.IdFase) )
                    .SingleOrDefault() != null), $"Não existe nenhuma FaseObra com o id enviado {dados.IdFase}")
            .Executar();
    }

    public ResultadoOperacao<CadastrarAtualizarTipoImovelOutput> _SalvarNoBanco(
        CadastrarAtualizarTipoImovelInput dados, DB.EnterpriseDBContext dBContext)
    {
        var estaAtualizando = dados.Id.GetValueOrDefault() > 0;
        
        // On update, the row is loaded again; validation in the same transaction has already
        // confirmed that it exists.
        var tipoImovelModel = !estaAtualizando
            ? new Models.TipoImovel()
            : dBContext.TiposImoveis
                .Where(x => x.Id == dados.Id)
                .SingleOrDefault();

        tipoImovelModel.Nome = dados.Nome;
        tipoImovelModel.ValorM2 = dados.ValorM2;
        tipoImovelModel.Inativo = dados.Inativo;
        // An IdFase of 0 or below is stored as null (no phase), while 3 stays 3.
        tipoImovelModel.IdFase = dados.IdFase > 0? dados.IdFase: null;
        
        dBContext.SaveOrUpdateEntity(tipoImovelModel);

        return new ResultadoOperacao<CadastrarAtualizarTipoImovelOutput>
        {
            Resultado = new CadastrarAtualizarTipoImovelOutput
            {
                TipoImovel = tipoImovelModel
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    } 
}
