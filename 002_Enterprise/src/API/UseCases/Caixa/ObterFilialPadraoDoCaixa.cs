/*
 * Looks up a cash register (CaixaBancaria) by its Oid, follows its ItemOid to a row of FILIALCAD,
 * and returns that branch's Oid, name and code wrapped in a ResultadoOperacao. Executar runs
 * _ExecutarValidacoes first and calls _ContinuarAposValidacoes only when the validation result
 * reports DadosValidos. Otherwise it returns an ERRO result with code E000A that carries the
 * validation message. Both lookups are Memoize-wrapped instance fields, called again with the same
 * arguments in each validation step and in the continuation.
 */
using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Caixa
{
    using Enterprise.Models;


    public record ObterFiliaPadraoDoCaixaOutPut {
        public int Oid { get; set; }
        public string Nome { get; set; } = default!;
        public string CodigoFilial { get; set; } = default!;
    }
    public class ObterFilialPadraoDoCaixa
    {
        public ResultadoOperacao<ObterFiliaPadraoDoCaixaOutPut> Executar(int oidCaixa, EnterpriseDBContext dbContext)
        {
            // The try covers validation and continuation alike. A database error, or
            // SingleOrDefault meeting more than one row, comes back through
            // ObterResultadoOperacaoParaExcecao instead of propagating to the caller.
            try
            {
                var validacoes = _ExecutarValidacoes(oidCaixa, dbContext);
                if (validacoes.DadosValidos)
                {
                    return _ContinuarAposValidacoes(oidCaixa, dbContext);
                }
                else
                {
                    var erro = new ResultadoOperacao<ObterFiliaPadraoDoCaixaOutPut>();

                    // Resultado is left at its default on failure, so callers must check Status
                    // before reading it.
                    erro.Resultado = default!;
                    erro.Status = StatusOperacao.ERRO;
                    // The pipeline's message is handed to ObterMensagemErro under the %mensagem
                    // key of code E000A.
                    erro.Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", validacoes.Mensagem } })
                    };

                    return erro;
                }
                
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<ObterFiliaPadraoDoCaixaOutPut>.Obter(ex);
            }
        }

        public ResultadoValidacao<string> _ExecutarValidacoes(int oidCaixa, EnterpriseDBContext dbContext)
        {
            // Checks run in this order: positive oid, caixa exists, caixa ItemOid greater than 7,
            // branch row exists for that ItemOid. The last three dereference the caixa from
            // _ObterCaixa, so they rely on the existence check; a null caixa reaching them would
            // throw, and Executar would turn that into an exception result. A caixa with ItemOid 7
            // or lower gets the same message as a missing branch.
            return new PipelineValidacoes<string>().Adicionar(
                                (_) => oidCaixa > 0,
                                "Oid do caixa deve ser maior que zero."
            ).Adicionar(
                                (_) => _ObterCaixa(oidCaixa, dbContext) is not null,
                                $"Caixa {oidCaixa} não encontrado."
            ).Adicionar(
                                (_) => _ObterCaixa(oidCaixa, dbContext).ItemOid > 7,
                                $"Filial não encontrada para este caixa."
            ).Adicionar(
                                (_) => _ObterFilial(_ObterCaixa(oidCaixa, dbContext).ItemOid, dbContext) is not null,
                                $"Filial não encontrada para este caixa."
            ).Executar();
        }

        public ResultadoOperacao<ObterFiliaPadraoDoCaixaOutPut> _ContinuarAposValidacoes(int oidCaixa, EnterpriseDBContext dbContext)
        {
            // Repeats both lookups with the arguments used in validation and does not null-check
            // either, so it depends on validation having shown that the caixa and its branch
            // exist.
            var filial = _ObterFilial(_ObterCaixa(oidCaixa, dbContext).ItemOid, dbContext);
            return new ResultadoOperacao<ObterFiliaPadraoDoCaixaOutPut>()
            {
                Erro = default!,
                Status = StatusOperacao.SUCESSO,
                Resultado = new ObterFiliaPadraoDoCaixaOutPut()
                {
                    Oid = filial.Oid,
                    Nome = filial.Nome,
                    CodigoFilial = filial.CodigoFilial
                }
            };
        }

        /// <summary>
        /// Because this field is initialized per instance, whatever the Memoize wrapper keeps
        /// belongs to this ObterFilialPadraoDoCaixa object only.
        /// </summary>
        private Func<int, EnterpriseDBContext, CaixaBancaria> _ObterCaixa = new Memoize<
            int,
            EnterpriseDBContext,
            CaixaBancaria>(
                (
                    int oidCaixa,
                    EnterpriseDBContext dbContext) =>
                {
                    // SingleOrDefault yields null when no row has this Oid and throws when more
                    // than one does.
                    var item = dbContext
                        .CaixaBancaria
                        .Where(x => x.Oid == oidCaixa)
                        .SingleOrDefault();

                    dbContext.DisposeEntity(item);

                    // The null-forgiving operator has no runtime effect, so a missing caixa is
                    // still returned as null, which is what the second validation tests.
                    return item!;

                }).Memoize();
        private Func<int, EnterpriseDBContext, Filial> _ObterFilial = new Memoize<
            int,
            EnterpriseDBContext,
            Filial>(
                (
                    int oidFilial,
                    EnterpriseDBContext dbContext) =>
                {
                    // FromSql supplies the column list, and the Where on Oid is composed over it.
                    // COALESCE keeps a NULL FILIAL column from reaching the entity as null. The
                    // interpolated string has no holes, so no parameters are sent.
                    var item = dbContext
                        .Filiais
                        .FromSql($"SELECT OID, CGC, CODEMPRESA, COALESCE(FILIAL,'') FILIAL, OIDEMPRESA, NOME FROM FILIALCAD")
                        .Where(x => x.Oid == oidFilial)
                        .SingleOrDefault();

                    dbContext.DisposeEntity(item);

                    return item!;


                }).Memoize();
    }
}
