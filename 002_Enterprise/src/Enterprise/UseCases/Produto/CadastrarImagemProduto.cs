/*
 * Registers a new image for a product inside one transaction. Executar opens the transaction and
 * runs the validation pipeline. Only when every rule passes does it insert an ImagemProduto row
 * and an operation log row, then it commits. The rules check that the product exists and is not
 * held by an exclusivity control, that name and path are present and short enough, that the name
 * and any given order are not already used by another non-video image of the same product, and
 * that the path ends in an accepted extension. The insert takes the product's exclusivity control,
 * saves the image, releases the control and writes the log, all through the same context and
 * transaction context. Any exception rolls back and is turned into an error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Produto
{
    public class CadastrarImagemProduto
    {
        /// <summary>
        /// Commit is reached on both the valid and the invalid branch, so a failed validation still
        /// ends its transaction normally. Only an exception reaches the catch and rolls back.
        /// </summary>
        public ResultadoOperacao<CadastrarImagemProdutoOutput> Executar(CadastrarImagemProdutoInput dados, EnterpriseDBContext dbContext, Enterprise.DB.TransactionContext.ITransactionContext transactionContext)
        {


            try
            {

                transactionContext.BeginTransaction(dbContext);

                // A null request skips the pipeline and gets the generic invalid-input result from
                // DadosInvalidosValidacao.
                ResultadoValidacao<CadastrarImagemProdutoInput> validacoes = dados != null ? _ExecutarValidacoes(dados, dbContext) :
                            new DadosInvalidosValidacao<CadastrarImagemProdutoInput>().ObterResutadoInvalidoInputDados();

                // On failure, the pipeline's message replaces the %mensagem placeholder in the
                // text of error E000A.
                ResultadoOperacao<CadastrarImagemProdutoOutput> resultadoOperacao = validacoes.DadosValidos ? _ContinuarAposValidacoes(dados, dbContext, transactionContext) :
                    new ResultadoOperacao<CadastrarImagemProdutoOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacoes.Mensagem } }),
                        }
                    };



                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception exc)
            {
                // Undoes the work done under this transaction before
                // ObterResultadoOperacaoParaExcecao converts the exception into an error result.
                transactionContext.Rollback();
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<CadastrarImagemProdutoOutput>.Obter(exc);
            }
        }



        public ResultadoValidacao<CadastrarImagemProdutoInput> _ExecutarValidacoes(CadastrarImagemProdutoInput dados, EnterpriseDBContext dbContext)
        {
            // This lookup runs before the pipeline is built, so it happens even when CodigoProduto
            // is empty. The existence rule below passes only if this lookup returned SUCESSO with
            // a Resultado of true.
            var resultadoValidarExistenciaProduto = new ValidarExistenciaProduto().Executar(dados.CodigoProduto, dbContext);

            return new PipelineValidacoes<CadastrarImagemProdutoInput>(dados)

                .Adicionar(_ => !string.IsNullOrEmpty(dados.CodigoProduto)
                    , "Codigo Produto é obrigatório.")

                .Adicionar(_ => resultadoValidarExistenciaProduto != null && resultadoValidarExistenciaProduto.Status == StatusOperacao.SUCESSO && resultadoValidarExistenciaProduto.Resultado
                    ,$"Produto não encontrado para o codigo ({dados.CodigoProduto}) informado.")


                .Adicionar(_ => new Utils.ControleDeExclusividadeProduto().VerificarControleExclusividade(dados.CodigoProduto, dbContext)
                    , _ => $"Produto [{dados.CodigoProduto}] está em uso.")

                .Adicionar(_ => !String.IsNullOrEmpty(dados.Nome)
                    , "Nome da imagem é obrigatório.")

                .Adicionar(_ => dados.Nome.Length <= 30
                    , "Campo 'Nome' deve ter no máximo 30 caracteres.")

                .Adicionar(_ => !String.IsNullOrEmpty(dados.CaminhoImagem)
                    , "Caminho da Imagem é obrigatório.")

                .Adicionar(_ => dados.CaminhoImagem.Length <= 254
                    , "Campo 'CaminhoImagem' deve ter no máximo 254 caracteres.")

                .Adicionar(_ => _ValidarNomeImagem(dados.Nome,dados.CodigoProduto, dbContext)
                    , _ => $"Nome da Imagem [{dados.Nome}] não deve se repetir para o produto em questão.")

                .Adicionar(_ => dados.Ordem == null || dados.Ordem > 0
                    , "A ordem deve ser maior que 0.")

                .Adicionar(_ => dados.Ordem == null || _ValidarOrdem(dados.Ordem.Value, dados.CodigoProduto, dbContext)
                    , _ => $"A ordem informada já existe para outra imagem do produto em questão.")

                .Adicionar(_ => _ValidarExtensoesValidas(dados.CaminhoImagem)
                    , $"Extensão da Imagem inválida.")

                .Executar();
        }

        /// <summary>
        /// Returns true when no non-video image of this product already has this name; a null Video
        /// counts as an image. SingleOrDefault throws if two or more such rows exist.
        /// </summary>
        private bool _ValidarNomeImagem(string nomeImagem, string codigoProduto, EnterpriseDBContext dbContext)
        {
            var resultImagem = dbContext.ImagensProdutos.Where(x => x.NomeDaImagem == nomeImagem && x.CodigoProduto == codigoProduto && (x.Video ?? false) == false).SingleOrDefault();

            return resultImagem == null ? true : false;
        }

        /// <summary>
        /// Counts the product's non-video images with this order and passes only when there are
        /// none. For example, a requested order of 2 fails if any existing image of the product
        /// already uses 2.
        /// </summary>
        private bool _ValidarOrdem(int ordem, string codigoProduto, EnterpriseDBContext dbContext)
        {
            var ImagemProduto = dbContext.ImagensProdutos.Where(x => x.Ordem == ordem && x.CodigoProduto == codigoProduto && (x.Video ?? false) == false);
            int qtdeRegistros = ImagemProduto == null ? 0 : ImagemProduto.Count();

            return qtdeRegistros == 0 ? true : false;
        }

        /// <summary>
        /// Trims the path and compares its ending case-insensitively. So 'foto.JPG ' passes, while
        /// 'foto.jpeg' and 'foto.png' fail.
        /// </summary>
        private bool _ValidarExtensoesValidas(string caminhoImagem)
        {
            return caminhoImagem.Trim().EndsWith(".gif", StringComparison.OrdinalIgnoreCase) || caminhoImagem.Trim().EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || caminhoImagem.Trim().EndsWith(".bmp", StringComparison.OrdinalIgnoreCase) ? true : false;
        }

        /// <summary>
        /// Called only after validation passed. It wraps the saved entity, converted by
        /// ConversorImagemProdutoOutput, in a success result.
        /// </summary>
        public ResultadoOperacao<CadastrarImagemProdutoOutput> _ContinuarAposValidacoes(CadastrarImagemProdutoInput dados, EnterpriseDBContext dbContext, Enterprise.DB.TransactionContext.ITransactionContext transactionContext)
        {
            var produtosImagem = _IncluirImagemProduto(dados, dbContext, transactionContext);

            return new ResultadoOperacao<CadastrarImagemProdutoOutput>()
            {
                Resultado = new CadastrarImagemProdutoOutput()
                {
                    ImagemProduto = new UseCases.Produto.Conversores.ConversorImagemProdutoOutput().ConverterObjetoImagemProdutoEmImagemProdutoOutput(produtosImagem, dbContext),
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        public ImagemProduto _IncluirImagemProduto(CadastrarImagemProdutoInput dados, EnterpriseDBContext dbContext, Enterprise.DB.TransactionContext.ITransactionContext transactionContext)
        {
            // The next order is the highest existing order among the product's non-video images
            // plus one. With orders 1, 2 and 5 the new image gets 6. With no images,
            // DefaultIfEmpty yields null, Max gives null, ?? turns it into 0, and the result is 1.
            // A maximum of 0 or below also gives 1.
            Func<int> _ObterOrdem = () =>
            {
                int ordem = dbContext.ImagensProdutos.Where(c => c.CodigoProduto == dados.CodigoProduto && (c.Video ?? false) == false).Select(c => c.Ordem).DefaultIfEmpty().Max() ?? 0;

                return ordem <= 0 ? 1 : ordem + 1;
            };

            // This one instance takes the control before the insert and releases it after
            // SaveChanges, both under the caller's transaction context.
            var controleExclusividadeProduto = new Utils.ControleDeExclusividadeProduto();

            //PEGAR CONTROLE DE EXCLUSIVIDADE.
            controleExclusividadeProduto.GerarControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);

            // Ordem falls back to _ObterOrdem only when the request left it null. Video is set to
            // false, which matches the non-video filters used by the validations.
            var produtoImagem = new ImagemProduto
            {
                CodigoProduto = dados.CodigoProduto,
                NomeDaImagem = dados.Nome,
                ImagemDoProduto = dados.CaminhoImagem,
                Ordem = dados.Ordem ?? _ObterOrdem(),
                Video = false
            };

            dbContext.Add(produtoImagem);

            dbContext.SaveChanges();

            //REMOVER CONTROLE DE EXCLUSIVIDADE.
            controleExclusividadeProduto.RemoverControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);

            // The log is written after the control is released; its Referencia puts the image name
            // between angle brackets.
            _IncluirLog("PRODUTOCAD", "Inclusão de imagem - <" + dados.Nome + ">.", dados, dbContext, "I");

            return produtoImagem;
        }

        /// <summary>
        /// Writes one LogOperacao row with a new Oid from GerarOid and the database's date and
        /// time. CodigoOperacao is set to 'I', and the filial code comes from the user data
        /// returned by _ObterDadosUsuario.
        /// </summary>
        public bool _IncluirLog(string arquivo, string referencia, CadastrarImagemProdutoInput dados, EnterpriseDBContext dbContext, string operacao = "")
        {
            var oid = new GerarOid().Executar<LogOperacao>(dbContext);

            LogOperacao logOp = new LogOperacao
            {
                Oid = oid,
                NumeroOrdem = 0,
                Arquivo = arquivo,
                Data = new ObterDataHoraBD().Executar(dbContext),
                UsuarioOid = dados.OidUsuario,
                CodigoOperacao = "I",
                Opcao = "API Enterprise/ Incluir - alterar - excluir produto via API",
                CodigoFilial = _ObterDadosUsuario((dados.OidUsuario, dbContext)).Resultado.CodigoFilial,
                NumeroDocumento = "",
                Referencia = referencia,
                ClienteOid = 7,
                CodigoProduto = dados.CodigoProduto,
                Sistema = "API",
                HistoricoAlteracao = ""
            };

            dbContext.Add(logOp);

            dbContext.SaveChanges();

            return true;
        }

        /// <summary>
        /// Wraps ObterDadosUsuario.Executar in MemoizeOneArgument, keyed by the pair of user Oid
        /// and context. Because this is an instance field, each CadastrarImagemProduto object
        /// builds its own wrapper.
        /// </summary>
        public Func<(int oidUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<UseCases.Usuario.ObterDadosUsuarioOutput>> _ObterDadosUsuario = new Enterprise.Utils.MemoizeOneArgument<(int oidUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<UseCases.Usuario.ObterDadosUsuarioOutput>>(
    (input) => new UseCases.Usuario.ObterDadosUsuario().Executar(input.oidUsuario, input.dbContext)).Memoize();
    }
}
