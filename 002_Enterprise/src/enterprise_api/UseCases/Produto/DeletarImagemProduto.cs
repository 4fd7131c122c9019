/*
 * Deletes one non-video image of a product inside a transaction and closes the gap it leaves in
 * the image order. Executar opens the transaction and runs three validation rules: the product
 * exists, the exclusivity check passes and the image is found. Only when all pass does it call
 * _ContinuarAposValidacoes; otherwise it returns an E000A error and still commits.
 * _ContinuarAposValidacoes takes the product's exclusivity control, removes the image, renumbers
 * later images through _RefazerOrdem, writes a LogOperacao row through _IncluirLog and releases
 * the control, while any exception rolls everything back and becomes an error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Produto
{
    /// <summary>
    /// Request data: the acting user's oid, used for the exclusivity control and the log, the
    /// product code and the image Id within that product.
    /// </summary>
    public record DeletarImagemProdutoInput
    {
        public int OidUsuario { get; set; }

        public string CodigoProduto { get; set; }

        public int Id { get; set; }
    }

    public class DeletarImagemProduto
    {
        public ResultadoOperacao<GenericDeletarOutput> Executar(DeletarImagemProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // Opened before validation, so the reads and every write that follows, including
                // the log, commit or roll back as one unit.
                transactionContext.BeginTransaction(dbContext);
                var validacao = _ExecutarValidacoes(dados, dbContext);
                var ret = validacao.DadosValidos ?
                    _ContinuarAposValidacoes(dados, dbContext, transactionContext) :
                    new ResultadoOperacao<GenericDeletarOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                            {
                                { "%mensagem", validacao.Mensagem }
                            })
                        }
                    };
                // Reached on both branches; when validation failed this code made no writes, so
                // the commit only closes the transaction.
                transactionContext.Commit();
                return ret;
            }
            catch (Exception ex)
            {
                // Any exception, from validation or from a write, undoes the SaveChanges calls
                // made so far and is returned as a ResultadoOperacao instead of being rethrown.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<GenericDeletarOutput>.Obter(ex);
            }

        }

        public Validacoes.ResultadoValidacao<DeletarImagemProdutoInput> _ExecutarValidacoes(DeletarImagemProdutoInput dados, EnterpriseDBContext dbContext)
        {
            // Runs before the pipeline is built; the first rule passes only when this call is
            // non-null, has status SUCESSO and its Resultado is true.
            var validarExistenciaProduto = new ValidarExistenciaProduto().Executar(dados.CodigoProduto, dbContext);
            var rnValidacoes = new Validacoes.PipelineValidacoes<DeletarImagemProdutoInput>(dados)
                .Adicionar(x => validarExistenciaProduto != null && validarExistenciaProduto.Status == StatusOperacao.SUCESSO && validarExistenciaProduto.Resultado,
                    "Produto não encontrado para o codigo (" + dados.CodigoProduto + ") informado.")
                .Adicionar(x => new Utils.ControleDeExclusividadeProduto().VerificarControleExclusividade(dados.CodigoProduto, dbContext),
                    x => "Produto [" + dados.CodigoProduto + "] está em uso.")
                .Adicionar(x => _ObterImagem((dados.CodigoProduto, dados.Id, dbContext)) != null,
                    x => $"Imagem de Id [{dados.Id}] não encontrada para o produto [{dados.CodigoProduto}].")
                .Executar();
            return rnValidacoes;
        }

        public ResultadoOperacao<GenericDeletarOutput> _ContinuarAposValidacoes(DeletarImagemProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var controleDeExclusao = new Utils.ControleDeExclusividadeProduto();
            // Taken before any change to the images and released only after the log row is saved.
            controleDeExclusao.GerarControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);

            var imagem = _ObterImagem((dados.CodigoProduto, dados.Id, dbContext));
            // The removed image's position is kept because _RefazerOrdem starts renumbering from
            // it.
            var ordemExcluida = imagem.Ordem;
            string nomeImagem = imagem.NomeDaImagem;

            if (imagem != null)
            {
                dbContext.Remove(imagem);
                dbContext.SaveChanges();
            }

            // Runs after the removal has been saved, so the deleted row is no longer among the
            // images it reads.
            _RefazerOrdem(ordemExcluida, dados, dbContext);

            _IncluirLog("PRODUTOCAD", "Exclusão de imagem - <" + nomeImagem + ">.", dados, dbContext, "E");
            controleDeExclusao.RemoverControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);

            var output = new ResultadoOperacao<GenericDeletarOutput>
            {
                Resultado = new GenericDeletarOutput()
                {
                    Excluido = true
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
            return output;
        }

        public bool _IncluirLog(string arquivo, string referencia, DeletarImagemProdutoInput dados, EnterpriseDBContext dbContext, string operacao = "")
        {
            // The log's Oid is generated for LogOperacao, and its date comes from ObterDataHoraBD
            // using the same context.
            int numOrd = new GerarOid().Executar<LogOperacao>(dbContext);
            LogOperacao novoLog = new LogOperacao()
            {
                Oid = numOrd,
                NumeroOrdem = 0,
                Arquivo = arquivo,
                Data = new ObterDataHoraBD().Executar(dbContext),
                UsuarioOid = dados.OidUsuario,
                CodigoOperacao = "E",
                Opcao = "API Enterprise/ Incluir - alterar - excluir produto via API",
                CodigoFilial = _ObterDadosUsuario((dados.OidUsuario, dbContext)).Resultado.CodigoFilial,
                NumeroDocumento = "",
                Referencia = referencia,
                ClienteOid = 7,
                CodigoProduto = dados.CodigoProduto,
                Sistema = "API",
                HistoricoAlteracao = ""
            };
            // Saved right away, inside the transaction opened by Executar, so a later failure also
            // removes this row.
            dbContext.Add(novoLog);
            dbContext.SaveChanges();

            return true;
        }

        /// <summary>
        /// Looks up a non-video image by product code and Id; SingleOrDefault returns null when
        /// none matches and throws if more than one does. It is called with the same tuple both
        /// during validation and before the removal.
        /// </summary>
        private Func<(string, int, EnterpriseDBContext), ImagemProduto> _ObterImagem = new MemoizeOneArgument<(string, int, EnterpriseDBContext), ImagemProduto>(input =>
            input.Item3.ImagensProdutos.Where(x =>
                x.CodigoProduto == input.Item1
                    && x.Id == input.Item2
                    && x.Video == false
            ).SingleOrDefault()).Memoize();

        /// <summary>
        /// Shifts every later non-video image of the product down to fill the gap. Example: with
        /// orders 1, 2, 3, 4 and image 2 deleted, ordemAtual is 2, images 3 and 4 are read in
        /// ascending order and become 2 and 3. When ordemAtual is null the comparison matches
        /// nothing, so no image is changed.
        /// </summary>
        public bool _RefazerOrdem(int? ordemAtual, DeletarImagemProdutoInput dados, EnterpriseDBContext dbContext)
        {
            // Primeiro obter imagens que tem ordemNova maior que ordemAntiga;
            var listaImagensComOrdemMaior = dbContext.ImagensProdutos
                    .Where(x => x.CodigoProduto == dados.CodigoProduto
                        && x.Video == false
                        && x.Ordem > ordemAtual
                        ).OrderBy(x => x.Ordem)
                    .ToList();

            int? ordem = ordemAtual;
            listaImagensComOrdemMaior?.ForEach(imagem =>
            {
                // Assigning consecutive values from ordemAtual keeps the sequence contiguous even
                // if the later orders had gaps.
                imagem.Ordem = ordem;
                dbContext.Update(imagem);
                dbContext.SaveChanges();
                ordem = ordem + 1;
            });

            return true;
        }

        /// <summary>
        /// Wraps ObterDadosUsuario; _IncluirLog reads CodigoFilial from its Resultado to stamp the
        /// log row.
        /// </summary>
        public Func<(int, EnterpriseDBContext), ResultadoOperacao<Usuario.ObterDadosUsuarioOutput>> _ObterDadosUsuario = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<Usuario.ObterDadosUsuarioOutput>>(input =>
            new Usuario.ObterDadosUsuario().Executar(input.Item1, input.Item2)).Memoize();
    }
}
