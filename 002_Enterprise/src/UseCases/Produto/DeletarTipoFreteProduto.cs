/*
 * Deletes one freight type row from a product inside a transaction that the caller's
 * ITransactionContext opens and closes. Executar starts the transaction, runs a chain of
 * validations, and then either deletes through _ExcluirNoBanco or builds an E000A error carrying
 * the validation message. The deletion takes the product's exclusivity control, removes the row,
 * releases the control and writes an operation log. Parameter and user lookups go through function
 * fields built with MemoizeOneArgument, each keyed by one tuple that includes the database
 * context. Any exception rolls the whole transaction back and is turned into a result, not
 * rethrown.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Linq;
using System.Collections.Generic;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Usuario;
using Enterprise.UseCases.Produto.Utils;

namespace Enterprise.UseCases.Produto
{
    public class DeletarTipoFreteProduto
    {
        public ResultadoOperacao<bool> Executar(string codigoProduto, int idTipoFreteProduto, int oidUsuario, EnterpriseDBContext dBContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dBContext);

                // Validations run after BeginTransaction, so their queries share the same
                // transaction as the delete.
                ResultadoValidacao<int> validacoes = _ExecutarValidacoes(codigoProduto, idTipoFreteProduto, oidUsuario, dBContext);

                ResultadoOperacao<bool> resultado;

                if(validacoes.DadosValidos)
                {
                    resultado = _ExcluirNoBanco(codigoProduto, idTipoFreteProduto, oidUsuario, dBContext, transactionContext);
                }
                else
                {
                    // On invalid data the result is false with status ERRO, and no delete is
                    // attempted.
                    resultado = new ResultadoOperacao<bool>();
                    resultado.Resultado = false;
                    resultado.Status = StatusOperacao.ERRO;
                    resultado.Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validacoes.Mensagem } })
                    };
                }

                // Commit runs on both the success and the validation-failure branch, so the
                // transaction is closed either way.
                transactionContext.Commit();

                return resultado;
            }
            catch (Exception ex)
            {
                // Rollback undoes everything saved in this transaction, including the exclusivity
                // control, the removed row and the log entry.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }
        }

        /// <summary>
        /// The seed value idTipoFreteProduto is ignored by every rule; each lambda reads the
        /// captured arguments instead.
        /// </summary>
        public ResultadoValidacao<int> _ExecutarValidacoes(string codigoProduto, int idTipoFreteProduto, int oidUsuario, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<int>(idTipoFreteProduto)

                .Adicionar
                (
                    _ => !string.IsNullOrWhiteSpace(codigoProduto),
                    "É obrigatório informar CodigoProduto."
                )

                .Adicionar
                (
                    _ => idTipoFreteProduto > 0,
                    "O IDTipoDeFrete deve ser maior que 0."
                )

                .Adicionar
                (
                    _ =>
                        _ObterValorParametro(("TRABALHA_FRETE_POR_FAIXA_PESO_CUBAGEM", _ObterDadosUsuario((oidUsuario, dbContext)).Resultado.OidFilial, dbContext)) == "S",
                    "O parâmetro 'Trabalha com frete por faiza de peso e cubagem?' deve estar LIGADO na filial padrão do usuário."
                )

                .Adicionar
                (
                    _ =>
                        dbContext.Produtos
                        .Where(p => p.Codigo == codigoProduto)
                        .SingleOrDefault() != null,
                    "O Codigo Produto informado não existe."
                )

                .Adicionar
                (
                    _ =>
                        dbContext.TiposFreteProdutos
                        .Where(t => t.ID == idTipoFreteProduto && t.CodigoProduto == codigoProduto)
                        .SingleOrDefault() != null,
                    $"Não foi encontrado ID do tipo de Frete Produto ({idTipoFreteProduto}) para o Produto ({codigoProduto})."
                )

                .Adicionar
                (
                    _ => new ControleDeExclusividadeProduto().VerificarControleExclusividade(codigoProduto, dbContext),
                    _ => $"Produto [{codigoProduto}] está em uso."
                )

                .Executar();

        }

        public ResultadoOperacao<bool> _ExcluirNoBanco(string codigoProduto, int idTipoFreteProduto, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            ControleDeExclusividadeProduto controleDeExclusividade = new();

            // The exclusivity control is taken before the row is touched and is released only
            // after SaveChanges succeeds.
            controleDeExclusividade.GerarControleExclusividade(codigoProduto, oidUsuario, dbContext, transactionContext);

            // Only the ID is used here because validation has already confirmed that this ID
            // belongs to codigoProduto.
            TipoFreteProduto tipoFreteProduto = dbContext.TiposFreteProdutos.Where(x => x.ID == idTipoFreteProduto).SingleOrDefault();

            dbContext.Remove(tipoFreteProduto);
            dbContext.SaveChanges();

            controleDeExclusividade.RemoverControleExclusividade(codigoProduto, oidUsuario, dbContext, transactionContext);

            // For ID 12 the reference becomes "Exclusão de Tipo de Frete = <12>.", logged with
            // operation code "E".
            _IncluirLog("PRODUTOCAD", "Exclusão de Tipo de Frete = <" + idTipoFreteProduto.ToString() + ">."
                                       , oidUsuario, codigoProduto, dbContext, "E");

            return new ResultadoOperacao<bool>
            {
                Resultado = true,
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
        /// <summary>
        /// Writes one LogOperacao row and saves it at once. The oid comes from GerarOid, the
        /// timestamp from the database clock, and the filial code from the user's data.
        /// </summary>
        public bool _IncluirLog(string Arquivo, string Referencia, int oidUsuario, string codigoProduto, EnterpriseDBContext dbContext, string operacao = "")
        {
            int oid = new GerarOid().Executar<LogOperacao>(dbContext);

            LogOperacao log = new LogOperacao()
            {
                Oid = oid,
                NumeroOrdem = 0,
                Arquivo = Arquivo,
                Data = new ObterDataHoraBD().Executar(dbContext),
                UsuarioOid = oidUsuario,
                CodigoOperacao = operacao,
                Opcao = $"API Enterprise/ Incluir - alterar - excluir produto via API",
                CodigoFilial = _ObterDadosUsuario((oidUsuario, dbContext)).Resultado.CodigoFilial,
                NumeroDocumento = "",
                Referencia = Referencia,
                ClienteOid = 7,
                CodigoProduto = codigoProduto,
                Sistema = "API",
                HistoricoAlteracao = ""
            };

            dbContext.Add(log);
            dbContext.SaveChanges();
            return true;
        }

        /// <summary>
        /// Takes the tuple (internal parameter name, item oid, context) as its one argument and
        /// asks ObterParametros for the value, passing true as the third argument. An ERRO status
        /// is raised as an exception naming the parameter, so callers receive either the value or
        /// an exception.
        /// </summary>
        private Func<(string, int, EnterpriseDBContext), string> _ObterValorParametro = new MemoizeOneArgument<(string, int, EnterpriseDBContext), string>(new Func<(string, int, EnterpriseDBContext), string>(input =>
        {
            ObterParametroInput parametros = new()
            {
                NomeInterno = input.Item1,
                OidItem = input.Item2
            };
            ResultadoOperacao<ObterParametroOutput> resultado = new Parametro.ObterParametros().Executar(parametros, input.Item3, true);
            if(resultado.Status == StatusOperacao.ERRO)
            {
                throw new Exception($"Erro ao obter parâmetro ({input.Item1}): {resultado.Erro.Mensagem}");
            }
            return resultado.Resultado.Valor;
        })).Memoize();

        /// <summary>
        /// Fetches the user's data for the (user oid, context) pair. Both the parameter rule and
        /// _IncluirLog call it with the same pair.
        /// </summary>
        public Func<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>> _ObterDadosUsuario = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>>(new Func<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>>(input =>
        {
            return new Usuario.ObterDadosUsuario().Executar(input.Item1, input.Item2);
        })).Memoize();
    }
}
