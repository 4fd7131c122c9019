using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.UseCases.Produto.Utils;
using Enterprise.UseCases.Produto.Conversores;

namespace Enterprise.UseCases.Produto
{
    /// <summary>
    /// Cadastrar embalagem de produto.
    /// </summary>
    public class CadastrarEmbalagemProduto
    {
        /// <summary>
        /// Armazena uma embalgem.
        /// </summary>
        /// <param name="dados">Dados da embalagem.</param>
        /// <param name="dbContext">Contexto do banco de dados.</param>
        /// <param name="transactionContext">Contexto de transação do banco de dados.</param>
        /// <returns>Resultado da operação com os dados da embalagem.</returns>
        public ResultadoOperacao<CadastrarVolumeProdutoOutput> Executar(CadastrarEmbalagemProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // Aqui é aonde começa a transação. 
                transactionContext.BeginTransaction(dbContext);

                // A null input is rejected here, before _ExecutarValidacoes reads
                // dados.CodigoProduto, which would throw on null.
                var resultadoValidacao = dados == null ?
                    new DadosInvalidosValidacao<CadastrarEmbalagemProdutoInput>().ObterResutadoInvalidoInputDados() :
                    this._ExecutarValidacoes(dados, dbContext);

                // Every validation failure is reported under the single code E000A. The pipeline's
                // message replaces the %mensagem placeholder.
                var resultadoOperacao = !resultadoValidacao.DadosValidos ?
                    new ResultadoOperacao<CadastrarVolumeProdutoOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } })
                        }
                    } :
                    this._ContinuarAposValidacoes(dados, dbContext, transactionContext);

                // Commit also runs when validation failed and nothing was written. On success, the
                // exclusivity control, the package row and the log row all become durable together
                // here.
                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                // Any exception undoes every SaveChanges made inside the transaction. This
                // includes exceptions from the validation queries, the package insert and the log
                // insert. The caller then gets an error result instead of the exception.
                transactionContext.Rollback();
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<CadastrarVolumeProdutoOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// Executa as validações necessárias.
        /// </summary>
        /// <param name="dados">Dados que serão utilizados para a validação.</param>
        /// <param name="dbContext">Contexto do banco de dados.</param>
        /// <returns>Resultado da validação.</returns>
        public ResultadoValidacao<CadastrarEmbalagemProdutoInput> _ExecutarValidacoes(CadastrarEmbalagemProdutoInput dados, EnterpriseDBContext dbContext)
        {
            // The existence check runs before the pipeline is built, so it queries even when
            // CodigoProduto is empty. The pipeline rule below only inspects its stored result.
            var resultadoValidaoExistenciaProduto =
                new ValidarExistenciaProduto()
                .Executar(
                    codigoProduto: dados.CodigoProduto,
                    dbContext: dbContext);

            // Rule order matters. The CodigoBarras length rule dereferences the value, so it sits
            // after the rule that rejects null or blank. A blank Descricao passes, and later it is
            // stored as an empty string. The barcode must be absent from three places: package
            // identifiers, product references and the product reference table. All three report
            // the same message.
            ResultadoValidacao<CadastrarEmbalagemProdutoInput> rval = new PipelineValidacoes<CadastrarEmbalagemProdutoInput>(dados)
                .Adicionar(_ => !String.IsNullOrEmpty(dados.CodigoProduto), "O código do produto é obrigatório.")

                // Validar existência do código do produto.
                .Adicionar(_ => resultadoValidaoExistenciaProduto != null && resultadoValidaoExistenciaProduto.Status == StatusOperacao.SUCESSO && resultadoValidaoExistenciaProduto.Resultado, $"Produto não encontrado para o codigo ({dados.CodigoProduto}) informado.")

                // Validar se produto pode ser alterado.
                .Adicionar(_ => new ControleDeExclusividadeProduto().VerificarControleExclusividade(codigoProduto: dados.CodigoProduto, dbContext: dbContext), _ => $"Produto [{dados.CodigoProduto}] está em uso.")

                // CodigoBarras.
                .Adicionar(_ => !String.IsNullOrWhiteSpace(dados.CodigoBarras), "O código de barras é obrigatório.")
                .Adicionar(_ => dados.CodigoBarras.Length <= 30, "O campo 'CodigoBarras' deve ter até 30 caracteres.")

                // Quantidade.
                .Adicionar(_ => dados.Quantidade > 0, "A Quantidade deve ser maior que 0.")

                // Descricao.
                .Adicionar(_ => !String.IsNullOrWhiteSpace(dados.Descricao) ? dados.Descricao.Length <= 50 : true, "O campo 'Descricao' deve ter até 50 caracteres.")

                // Codigo de Barras produto.
                .Adicionar(_ => this._ValidarCodigoDeBarrasVolumeProduto(dados.CodigoBarras, dbContext), "O Codigo de Barras deve ser único (não deve se repetir para o produto em questão nem em outros produtos, tanto para embalagem quanto para o produto).")
                .Adicionar(_ => this._ValidarCodigoDeBarrasProduto(dados.CodigoBarras, dbContext), "O Codigo de Barras deve ser único (não deve se repetir para o produto em questão nem em outros produtos, tanto para embalagem quanto para o produto).")
                .Adicionar(_ => this._ValidarCodigoDeBarrasReferenciaProduto(dados.CodigoBarras, dbContext), "O Codigo de Barras deve ser único (não deve se repetir para o produto em questão nem em outros produtos, tanto para embalagem quanto para o produto).")

                // Executar validações.
                .Executar();

            // Resultado.
            return rval;
        }

        /// <summary>
        /// Verifica se o código de barras já existe em alguma embalagem.
        /// </summary>
        /// <param name="codigoDeBarras">Código de barras que será verificado.</param>
        /// <param name="dbContext">Contexto do banco de dados.</param>
        /// <returns>True se o código de barras não estiver cadastrado e false caso esteja.</returns>
        private bool _ValidarCodigoDeBarrasVolumeProduto(string codigoDeBarras, EnterpriseDBContext dbContext)
        {
            // True means the barcode is free, because no package has it as Identificacao.
            return dbContext.VolumesProdutos.Where(x => x.Identificacao == codigoDeBarras).FirstOrDefault() == null;
        }

        /// <summary>
        /// Verifica se o código de barras já existe para algum produto.
        /// </summary>
        /// <param name="codigoDeBarras">Código de barras que será verificado.</param>
        /// <param name="dbContext">Contexto do banco de dados.</param>
        /// <returns>True se o código de barras não estiver cadastrado e false caso esteja.</returns>
        private bool _ValidarCodigoDeBarrasProduto(string codigoDeBarras, EnterpriseDBContext dbContext)
        {
            // Checks the barcode against Produtos.Referencia, so it cannot duplicate a product's
            // own reference.
            return dbContext.Produtos.Where(x => x.Referencia == codigoDeBarras).FirstOrDefault() == null;
        }

        /// <summary>
        /// Verifica se o código de barras já existe nas referências de produtos.
        /// </summary>
        /// <param name="codigoDeBarras">Código de barras que será verificado.</param>
        /// <param name="dbContext">Contexto do banco de dados.</param>
        /// <returns>True se o código de barras não estiver cadastrado e false caso esteja.</returns>
        private bool _ValidarCodigoDeBarrasReferenciaProduto(string codigoDeBarras, EnterpriseDBContext dbContext)
        {
            // Checks the barcode against the ReferenciasDeProdutos table as well.
            return dbContext.ReferenciasDeProdutos.Where(x => x.Referencia == codigoDeBarras).FirstOrDefault() == null;
        }

        /// <summary>
        /// Continua ao executar as validações da entrada de dados.
        /// </summary>
        /// <param name="dados">Dados da embalagem.</param>
        /// <returns>Resultado da operação.</returns>
        public ResultadoOperacao<CadastrarVolumeProdutoOutput> _ContinuarAposValidacoes(CadastrarEmbalagemProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // Inclui a embalagem do produto.
            var volumeProduto = _IncluirProduto(dados, dbContext, transactionContext);

            // Resultado da operação.
            return new ResultadoOperacao<CadastrarVolumeProdutoOutput>()
            {
                Resultado = new CadastrarVolumeProdutoOutput() 
                { 
                    VolumeProduto = new ConversorVolumeProdutoOutput().ConverterObjetoVolumeProdutoEmVolumeProdutoOutput(volumeProduto, dbContext)
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Inclui a embalagem do produto.
        /// </summary>
        /// <param name="dados">Dados da entrada.</param>
        /// <param name="dbContext">Contexto do banco de dados.</param>
        /// <param name="transactionContext">Contexto de transação do banco de dados.</param>
        /// <returns>Objeto embalagem.</returns>
        public VolumeProduto _IncluirProduto(CadastrarEmbalagemProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // Objeto de controle de exclusividade.
            var controleDeExclusividadeProduto = new ControleDeExclusividadeProduto();

            // Adiciona o controle de exclusividade.
            controleDeExclusividadeProduto.GerarControleExclusividade(codigoProduto: dados.CodigoProduto, oidUsuario: dados.OidUsuario, dbContext: dbContext, transactionContext: transactionContext);

            // Objeto embalagem.
            VolumeProduto volumeProduto =
                new()
                {
                    CodigoProduto = dados.CodigoProduto,
                    QuantidadeVolume = dados.Quantidade,
                    Identificacao = dados.CodigoBarras,
                    Descricao = !string.IsNullOrWhiteSpace(dados.Descricao) ? dados.Descricao : string.Empty,
                    TipoVolume = "E",
                    ItemVolume = 0,
                    DataCadastro = new ObterDataHoraBD().Executar(dbContext),
                };

            // Adiciona a embalagem.
            dbContext.Add(volumeProduto);
            // The package is written inside the open transaction. If this throws,
            // RemoverControleExclusividade is not reached, and the rollback in Executar handles
            // cleanup.
            dbContext.SaveChanges();

            // Remove o controle de exclusividade.
            controleDeExclusividadeProduto.RemoverControleExclusividade(codigoProduto: dados.CodigoProduto, oidUsuario: dados.OidUsuario, dbContext: dbContext, transactionContext: transactionContext);

            // Inclusão no LOG
            _IncluirLog("PRODUTOCAD", $"Inclusão de embalagem - <{dados.CodigoBarras}>.", dados, dbContext, "I");

            // Objeto embalagem.
            return volumeProduto;
        }

        /// <summary>
        /// Inclusão Log
        /// </summary>
        /// <param name="Arquivo">Rotina do registro de LOG (5).</param>
        /// <param name="Referencia">Texto a ser armazenado na coluna de referência (50).</param>
        /// <param name="dados">Dados do produto</param>
        /// <param name="dbContext">Contexto com o banco de dados.</param>
        /// <param name="operacao">Operação realizada</param>
        /// <returns>Resposta afirmativa caso o inclusão tenha ocorrido como sucesso.</returns>
        public bool _IncluirLog(string Arquivo, string Referencia, CadastrarEmbalagemProdutoInput dados, EnterpriseDBContext dbContext, string operacao = "")
        {
            // Objeto de geração do OID.
            var oid = new GerarOid().Executar<LogOperacao>(dbContext);

            // Objeto de LOG.
            LogOperacao logOperacao = new LogOperacao
            {
                Oid = oid,
                NumeroOrdem = 0,
                Arquivo = Arquivo,
                Data = new ObterDataHoraBD().Executar(dbContext),
                UsuarioOid = dados.OidUsuario,
                CodigoOperacao = "I",
                Opcao = "API Enterprise/ Incluir - alterar - excluir produto via API",
                CodigoFilial = _ObterDadosUsuario((dados.OidUsuario, dbContext)).Resultado.CodigoFilial,
                NumeroDocumento = "",
                Referencia = Referencia,
                ClienteOid = 7,
                CodigoProduto = dados.CodigoProduto,
                Sistema = "API",
                HistoricoAlteracao = "",
            };

            // Adiciona o objeto de log.
            dbContext.Add(logOperacao);
            // The log row is saved on its own. A failure here throws into Executar and rolls back
            // the package insert too.
            dbContext.SaveChanges();

            // Always returns true. A failure surfaces only as an exception.
            return true;
        }

        /// <summary>
        /// Obtém os dados do usuário.
        /// </summary>
        public Func<(int Item1, EnterpriseDBContext Item2), ResultadoOperacao<ObterDadosUsuarioOutput>> _ObterDadosUsuario = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>>((input) => {
            // The user oid and context are packed into one tuple because the memoizer takes a
            // single argument. The delegate is an instance field, so any cached result is tied to
            // this CadastrarEmbalagemProduto instance. CodigoFilial is read from Resultado with no
            // status check.
            return new ObterDadosUsuario().Executar(oidUsuario: input.Item1, dbContext: input.Item2);
        }).Memoize();
    }
}
