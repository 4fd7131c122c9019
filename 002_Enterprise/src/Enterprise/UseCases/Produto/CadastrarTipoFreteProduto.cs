/*
 * Links a freight type to a product inside one transaction. Executar opens the transaction and
 * validates the request. When every rule passes, it inserts a TipoFreteProduto row and an
 * operation log row, then commits. The rules require a product code, no exclusivity control
 * blocking the product, and a positive freight type id that exists and is active. They also
 * require the parameter TRABALHA_FRETE_POR_FAIXA_PESO_CUBAGEM to be 'S' for the user's filial, an
 * existing product, and no existing link for the same product and freight type pair. The insert
 * sits between taking and releasing the product's exclusivity control. Any exception rolls back
 * and is converted into an error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Produto
{
    /// <summary>
    /// Caso de Uso que realiza cadastro de Tipo de Frete de produto.
    /// </summary>
    public class CadastrarTipoFreteProduto
    {
        public ResultadoOperacao<CadastrarTipoFreteProdutoOutput> Executar(CadastrarTipoFreteProdutoInput dados,
                                                                          EnterpriseDBContext dbContext,
                                                                          Enterprise.DB.TransactionContext.ITransactionContext transactionContext)
        {
            try
            {
                // A null request becomes an empty input, so it is validated like an empty request
                // and fails the blank CodigoProduto rule.
                dados = dados ?? new CadastrarTipoFreteProdutoInput();

                transactionContext.BeginTransaction(dbContext);

                ResultadoValidacao<CadastrarTipoFreteProdutoInput> validacoes = dados != null ? _ExecutarValidacoes(dados, dbContext) :
                                new DadosInvalidosValidacao<CadastrarTipoFreteProdutoInput>().ObterResutadoInvalidoInputDados();

                // A validation failure still leads to the Commit below; the pipeline's message
                // fills the %mensagem placeholder of error E000A.
                ResultadoOperacao<CadastrarTipoFreteProdutoOutput> resultadoOperacao = validacoes.DadosValidos ? _ContinuarAposValidacoes(dados, dbContext, transactionContext) :
                    new ResultadoOperacao<CadastrarTipoFreteProdutoOutput>()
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
                // Undoes the work done under this transaction, then turns the exception into an
                // error result through ObterResultadoOperacaoParaExcecao.
                transactionContext.Rollback();
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<CadastrarTipoFreteProdutoOutput>.Obter(exc);
            }
        }

        /// <summary>
        /// The parameter rule reads OidFilial from the user data result and compares the
        /// parameter's value to 'S' exactly, so 's' and 'N' both fail. The duplicate rule passes
        /// only when no row links this freight type to this product; SingleOrDefault throws if more
        /// than one does.
        /// </summary>
        public ResultadoValidacao<CadastrarTipoFreteProdutoInput> _ExecutarValidacoes(CadastrarTipoFreteProdutoInput dados, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<CadastrarTipoFreteProdutoInput>(dados)

                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.CodigoProduto)
                    , "É obrigatório informar CodigoProduto.")

                .Adicionar(_ => new Utils.ControleDeExclusividadeProduto().VerificarControleExclusividade(dados.CodigoProduto, dbContext), _ => $"Produto [{dados.CodigoProduto}] está em uso.")

                .Adicionar(_ => dados.IDTipoDeFrete > 0
                    , "O IDTipoDeFrete deve ser maior que 0.")

                .Adicionar(_ => _ObterValorParametro(("TRABALHA_FRETE_POR_FAIXA_PESO_CUBAGEM", _ObterDadosUsuario((dados.OidUsuario, dbContext)).Resultado.OidFilial, dbContext)) == "S"
                    , "O parâmetro 'Trabalha com frete por faiza de peso e cubagem?' deve estar LIGADO na filial padrão do usuário.")

                .Adicionar(_ => _ValidarExisteTipoFreteAtivo(dados.IDTipoDeFrete, dbContext)
                    , $"O Tipo Frete ({dados.IDTipoDeFrete}) não existe ou está inativo.")

                .Adicionar(_ => dbContext.Produtos.Where(p => p.Codigo == dados.CodigoProduto).SingleOrDefault() != null
                    , "O Codigo Produto informado não existe.")

                .Adicionar(_ => dbContext.TiposFreteProdutos.Where(t => t.IDTipoDeFrete == dados.IDTipoDeFrete && t.CodigoProduto == dados.CodigoProduto).SingleOrDefault() == null
                    , "O IDTipoDeFrete informado já existe para o Produto.")

                .Executar();
        }

        /// <summary>
        /// Essa função valida se o Tipo Frete está devidamente cadastrado e que está ativo.
        /// </summary>
        /// <param name="IDTipoDeFrete">IDENTIFICADOR ÚNICO DO TIPO DE FRETE.</param>
        /// <param name="dbContext">DbContext.</param>
        /// <returns>Caso o Tipo Frete esteja devidamente cadastrado e ativo, o retorno da função será TRUE. Caso contrário, retornará FALSE.</returns>
        private bool _ValidarExisteTipoFreteAtivo(int IDTipoDeFrete, EnterpriseDBContext dbContext)
        {
            // Active means Inativo equals 0. Any other value, or no row with this ID, returns
            // false. SingleOrDefault throws if the ID matches more than one active row.
            var tipoFrete = dbContext.TipoFrete.Where(f => f.ID == IDTipoDeFrete && f.Inativo == 0).SingleOrDefault();

            return (tipoFrete == null) ? false : true; 
        }

        /// <summary>
        /// Builds the output from the entity that _IncluirTipoFrete saved, so ID holds whatever
        /// value the entity carries after its SaveChanges.
        /// </summary>
        public ResultadoOperacao<CadastrarTipoFreteProdutoOutput> _ContinuarAposValidacoes(CadastrarTipoFreteProdutoInput dados,
                                                                                           EnterpriseDBContext dbContext,
                                                                                           Enterprise.DB.TransactionContext.ITransactionContext transactionContext)
        {
            var tipoFreteProduto = _IncluirTipoFrete(dados, dbContext, transactionContext);

            return new ResultadoOperacao<CadastrarTipoFreteProdutoOutput>()
            {
                Resultado = new CadastrarTipoFreteProdutoOutput()
                {
                    ID = tipoFreteProduto.ID,
                    CodigoProduto = tipoFreteProduto.CodigoProduto,
                    IDTipoDeFrete = tipoFreteProduto.IDTipoDeFrete,
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        public TipoFreteProduto _IncluirTipoFrete(CadastrarTipoFreteProdutoInput dados,
                                                  EnterpriseDBContext dbContext,
                                                  Enterprise.DB.TransactionContext.ITransactionContext transactionContext)
        {
            // This one instance takes the product's exclusivity control before the insert and
            // releases it after SaveChanges, both through the caller's transaction context.
            var controleExclusividadeProduto = new Utils.ControleDeExclusividadeProduto();

            //PEGAR CONTROLE DE EXCLUSIVIDADE.
            controleExclusividadeProduto.GerarControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);

            // Only the product code and the freight type id are set here; ID is not assigned by
            // this code.
            var produtoTipoFrete = new TipoFreteProduto
            {
                CodigoProduto = dados.CodigoProduto,
                IDTipoDeFrete = dados.IDTipoDeFrete,
            };

            dbContext.Add(produtoTipoFrete);

            dbContext.SaveChanges();

            //REMOVER CONTROLE DE EXCLUSIVIDADE.
            controleExclusividadeProduto.RemoverControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);

            // The log reference embeds the freight type id. For example, IDTipoDeFrete 3 gives
            // 'Inclusão de Tipo de Frete = <3>.'.
            _IncluirLog("PRODUTOCAD", "Inclusão de Tipo de Frete = <" + dados.IDTipoDeFrete.ToString() + ">.", dados, dbContext, "I");

            return produtoTipoFrete;
        }

        /// <summary>
        /// Writes one LogOperacao row with a new Oid from GerarOid, the database's date and time,
        /// CodigoOperacao 'I', and the filial code of the requesting user.
        /// </summary>
        public bool _IncluirLog(string Arquivo, string Referencia, CadastrarTipoFreteProdutoInput dados, EnterpriseDBContext dbContext, string operacao = "")
        {
            var oid = new GerarOid().Executar<LogOperacao>(dbContext);

            LogOperacao logOp = new LogOperacao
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
                HistoricoAlteracao = ""
            };

            dbContext.Add(logOp);

            dbContext.SaveChanges();

            return true;

        }

        /// <summary>
        /// Wrapped in MemoizeOneArgument and keyed by the tuple; d1 is passed as NomeInterno and d2
        /// as OidItem. An ERRO status from ObterParametros becomes an exception carrying d1 and the
        /// error message; otherwise the parameter's Valor is returned.
        /// </summary>
        private Func<(string d1, int d2, EnterpriseDBContext dbContext), string> _ObterValorParametro = new Enterprise.Utils.MemoizeOneArgument<(string d1, int d2, EnterpriseDBContext dbContext), string>(
           (input) =>
           {
               var dadosEntrada = new Parametro.ObterParametroInput()
               {
                   NomeInterno = input.d1,
                   OidItem = input.d2
               };
               var resultadoOperacao2 = new UseCases.Parametro.ObterParametros().Executar(dadosEntrada, input.dbContext, true);

               if (resultadoOperacao2.Status == StatusOperacao.ERRO) throw new Exception($"Erro ao obter parâmetro ({input.d1}): {resultadoOperacao2.Erro.Mensagem}");

               return resultadoOperacao2.Resultado.Valor;

           }).Memoize();

        /// <summary>
        /// Passes the tuple's Oid and context to ObterDadosUsuario.Executar. Both the parameter
        /// rule in _ExecutarValidacoes and _IncluirLog read the user's filial through this field.
        /// </summary>
        public Func<(int Oid, EnterpriseDBContext dbContext), ResultadoOperacao<UseCases.Usuario.ObterDadosUsuarioOutput>> _ObterDadosUsuario = new Enterprise.Utils.MemoizeOneArgument<(int Oid, EnterpriseDBContext dbContext), ResultadoOperacao<UseCases.Usuario.ObterDadosUsuarioOutput>>(
          (input) => new UseCases.Usuario.ObterDadosUsuario().Executar(input.Oid, input.dbContext)).Memoize();
    }
}
