/*
 * Deletes one message template by id once it exists, the user is authorized on its branch and no
 * ControleMensageria row references it. Executar wraps validation and removal in a transaction. A
 * failed validation returns E000A with Excluido false, and an exception rolls back and is mapped
 * to an error result. Validation and removal both obtain the template through _ObterModeloMensagem
 * with the same (id, context) key.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Web;

namespace Enterprise.UseCases.Mensageria.ModeloMensagem
{
    public class DeletarModeloMensagem
    {
        public ResultadoOperacao<DeletarModeloMensagemOutput> Executar(int id, UsuarioLogado usuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                ResultadoValidacao<int> resultadoValidacao = _ExecutarValidacoes(id, usuario, dbContext);

                // Unlike the registration flow, a validation failure here still returns a
                // Resultado, with Excluido set to false.
                ResultadoOperacao<DeletarModeloMensagemOutput> resultado = resultadoValidacao.DadosValidos ?
                    _ContinuarAposValidacoes(id, dbContext) :
                    new ResultadoOperacao<DeletarModeloMensagemOutput>
                    {
                        Resultado = new DeletarModeloMensagemOutput
                        {
                            Excluido = false
                        },
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
                        },
                    };

                transactionContext.Commit();
                return resultado;
            }
            catch (Exception erro)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<DeletarModeloMensagemOutput>.Obter(erro);
            }
        }

        public ResultadoValidacao<int> _ExecutarValidacoes(int id, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            // The template's branch code drives the authorization rule, so it is loaded before the
            // pipeline is built.
            var modelo = _ObterModeloMensagem((id, dbContext));

            // The ControleMensageria query only runs when the template exists, so an unknown id
            // does not trigger it.
            var possuiMensageriaAssociada = modelo != null &&
                dbContext.ControleMensageria.Any(controle => controle.IdModeloMensagem == id);

            return new PipelineValidacoes<int>(id)
                .Adicionar(_ => modelo != null, _ => "Mensagem não cadastrada.")
                .Adicionar(_ => ModeloMensagemUtils.CodigoFilialAutorizada(modelo?.codigoFilial, usuario), _ => "Usuário não tem autorização na filial [" + modelo?.codigoFilial + "] em que esse modelo está cadastrado.")
                .Adicionar(_ => !possuiMensageriaAssociada, _ => "O modelo de mensagem possui mensageria associado por isto não pode ser excluído. Você pode desativá-lo.")
                .Executar();
        }

        public ResultadoOperacao<DeletarModeloMensagemOutput> _ContinuarAposValidacoes(int id, EnterpriseDBContext dbContext)
        {
            // Only called after validation passed, so the template is expected to exist here.
            var modelo = _ObterModeloMensagem((id, dbContext));

            dbContext.ModelosMensagens.Remove(modelo);
            dbContext.SaveChanges();

            return new ResultadoOperacao<DeletarModeloMensagemOutput>
            {
                Resultado = new DeletarModeloMensagemOutput
                {
                    Excluido = true
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// The lookup is wrapped by MemoizeOneArgument and keyed by the (id, context) tuple, and
        /// the field belongs to the instance, so each DeletarModeloMensagem has its own wrapper.
        /// </summary>
        private readonly Func<(int, EnterpriseDBContext), Enterprise.Models.ModeloMensagem> _ObterModeloMensagem = new MemoizeOneArgument<(int, EnterpriseDBContext), Enterprise.Models.ModeloMensagem>(
            input => input.Item2.ModelosMensagens.SingleOrDefault(m => m.Id == input.Item1)
        ).Memoize();
    }
}
