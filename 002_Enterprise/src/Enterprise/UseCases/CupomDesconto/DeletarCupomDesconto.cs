/*
 * Deletes a discount coupon. Executar opens a transaction and validates the id; when the id is
 * valid, _SalvarNoBanco removes the coupon together with its controle, produto and filial rows in
 * one SaveChanges and then writes an operation log entry. The coupon is loaded through
 * _ObterCupom, which the validation rules and the deletion both call with the same (id, context)
 * pair. Invalid input yields Resultado false with an E000A error, and exceptions roll the
 * transaction back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using static Enterprise.Utils.ObterResultadoOperacaoParaExcecao<bool>;

namespace Enterprise.UseCases.CupomDesconto
{
    public class DeletarCupomDesconto
    {
        /// <summary>
        /// Loads the coupon with its filiais, produtos and controles by id from the given context.
        /// The query is wrapped in MemoizeOneArgument, and the wrapper is created once per
        /// DeletarCupomDesconto instance.
        /// </summary>
        private Func<(int, EnterpriseDBContext), Models.CupomDesconto> _ObterCupom =
            new MemoizeOneArgument<(int, EnterpriseDBContext), Models.CupomDesconto>(input =>
                input.Item2.CuponsDesconto
                    .Include(x => x.FilaisCupom)
                    .Include(x => x.ProdutosCupom)
                    .Include(x => x.Controles)
                        .SingleOrDefault(x => x.Id == input.Item1)).Memoize();

        public ResultadoOperacao<bool> Executar(int idCupom, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The validation queries and the deletion share one transaction.
                transactionContext.BeginTransaction(dbContext);

                var validacao = _ExecutarValidacoes(idCupom, dbContext);
                var retorno = validacao.DadosValidos ? _SalvarNoBanco(idCupom, oidUsuario, dbContext, transactionContext) :
                    new ResultadoOperacao<bool>()
                    {
                        Resultado = false,
                        Status = StatusOperacao.ERRO,
                        Erro = new()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new()
                            {
                                { "%mensagem", validacao.Mensagem },
                            })
                        }
                    };

                // Commit also runs on the validation-failure path, where nothing was queued for
                // deletion.
                transactionContext.Commit();

                return retorno;
            }
            catch (Exception e)
            {
                transactionContext.Rollback();
                // Obter is the static member imported from ObterResultadoOperacaoParaExcecao<bool>
                // by the using static directive.
                return Obter(e);
            }
        }

        /// <summary>
        /// Applies three rules: the id must be positive, the coupon must exist, and it must have no
        /// controle rows, which the message describes as orçamento or nota fiscal links. The third
        /// rule reads the loaded coupon, which the existence rule before it requires; a null
        /// Controles collection counts as empty.
        /// </summary>
        public ResultadoValidacao<int> _ExecutarValidacoes(int idCupom, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<int>(idCupom)
                .Adicionar(_ => idCupom > 0, _ => "O id do cupom deve ser maior que 0.")
                .Adicionar(_ => _ObterCupom((idCupom, dbContext)) != null,
                    _ => $"Cupom não encontrado para o idCupom informado [{idCupom}].")
                .Adicionar(_ => (_ObterCupom((idCupom, dbContext)).Controles ?? new List<CupomDescontoControle>()).Count == 0,
                    _ => $"O cupom [{idCupom}] não pode ser excluído porque possui orçamento/ nota fiscal vinculado.")
                .Executar();
        }

        public ResultadoOperacao<bool> _SalvarNoBanco(int idCupom, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var dhAtual = new ObterDataHoraBD().Executar(dbContext);
            // Uses the same (id, context) pair as the validation rules.
            var cupom = _ObterCupom((idCupom, dbContext));

            // The child rows are marked for removal together with the parent, so the single
            // SaveChanges below deletes them along with the coupon.
            cupom.Controles?.ForEach(controle => dbContext.Remove(controle));
            cupom.ProdutosCupom?.ForEach(produto => dbContext.Remove(produto));
            cupom.FilaisCupom?.ForEach(filial => dbContext.Remove(filial));
            dbContext.Remove(cupom);

            dbContext.SaveChanges();

            var resultado = new GravarLogOperacao()
                .Executar(_GerarDadosLog(idCupom, oidUsuario), dbContext, transactionContext);

            // Resultado is true only when the log write succeeded; Status and Erro come from the
            // log result.
            return new ResultadoOperacao<bool>()
            {
                Resultado = resultado.Status == StatusOperacao.SUCESSO,
                Erro = resultado.Erro,
                Status = resultado.Status
            };
        }

        /// <summary>
        /// Builds the log record for the deletion; it identifies the coupon by the id passed in,
        /// since the entity has already been removed.
        /// </summary>
        private GravarLogOperacaoInput _GerarDadosLog(int idCupom, int oidUsuario)
        {
            return new GravarLogOperacaoInput()
            {
                Tipo = Operacao.EXCLUSAO,
                Historico = $"Exclusão Cupom de Desconto - Código: [{idCupom}]",
                Filial = string.Empty,
                Opcao = "Central de Cadastros - Cupom de desconto",
                Arquivo = "Cupom Desc.",
                UsuarioOid = oidUsuario
            };
        }
    }
}
