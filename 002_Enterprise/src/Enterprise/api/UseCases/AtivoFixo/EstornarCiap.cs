/*
 * Reverses a CIAP entry, a ControleCreditoIcmsAtivoPermanente row, inside a transaction. Executar
 * first runs a validation pipeline that checks the user and CIAP oids and that the CIAP exists. It
 * also checks that a processed CIAP is its branch's latest processed month, and that no
 * MovimentacoesAtivoFixo row for it carries a MovimentoContabilOid above 7. Only then does it
 * begin the transaction, call _ContinuarAposValidacoes with the database clock and commit. Any
 * exception caught triggers a rollback and is converted into a failed result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Exceptions;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.AtivoFixo;

public interface IEstornarCiap
{
    ResultadoOperacao<EstornarCiap.Output> Executar(EstornarCiap.Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDataHoraBD obterDataHoraBD);
}

public partial class EstornarCiap : IEstornarCiap
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDataHoraBD obterDataHoraBD)
    {
        try
        {
            if (!_ExecutarValidacoes(input, dbContext, out ErroSistema erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema);
            }

            // The transaction starts only after validation, so the read-only checks run outside
            // it.
            transactionContext.BeginTransaction(dbContext);

            var output = _ContinuarAposValidacoes(input, dbContext, obterDataHoraBD);

            transactionContext.Commit();

            return ResultadoOperacao<Output>.Sucesso(output);
        }
        catch (Exception excecao)
        {
            // This runs for every exception caught here, including ones raised during validation,
            // before the error is converted.
            transactionContext.Rollback();

            return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
        }
    }

    private static bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema erroSistema)
    {
        var resultadoValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(
                p => p is not null,
                "Dados de entrada inválidos."
            )
            .Adicionar(
                p => p.UsuarioOid > 7 || p.UsuarioOid == 1,
                p => $"ID [{p.UsuarioOid}] do usuário é inválido."
            )
            .Adicionar(
                p => p.CiapOid > 0,
                "OID do CIAP é inválido."
            )
            .Adicionar(
                p => _ObterCiap((p.CiapOid, dbContext)) is not null,
                p => $"CIAP [{p.CiapOid}] não encontrado."
            )
            .Adicionar(
                p => {
                    // Looks the CIAP up again through _ObterCiap with the same (oid, context)
                    // tuple as the existence rule.
                    var ciap = _ObterCiap((p.CiapOid, dbContext));
                    if (ciap.Processado) {
                      var mesAnoDoCiapSendoEstornado = ciap.MesAnoCalculo;
                      var ultimaParcelaProcessadaDaFilial = _ObterUltimaParcelaProcessadaFilial(p, dbContext);
                      // Only the newest processed month of the branch may be reversed. If exactly
                      // one side has a month, the rule fails; if both are null, it passes;
                      // otherwise the two months must be equal. For example, a CIAP at month M
                      // passes when the branch's latest processed month is M, and fails when that
                      // latest month is after M.
                      return mesAnoDoCiapSendoEstornado.HasValue != ultimaParcelaProcessadaDaFilial.HasValue
                        ? false
                        : !mesAnoDoCiapSendoEstornado.HasValue
                        ? true
                        : mesAnoDoCiapSendoEstornado.Value == ultimaParcelaProcessadaDaFilial.Value;
                    }
                    // Unprocessed CIAPs skip the latest-month check entirely.
                    return true;
                },
                "Somente é permitido estornar a última parcela processada."
            )
            .Adicionar(
                p => !_VerificarCiapContabilizado(p, dbContext),
                "CIAP já contabilizado não pode ser estornado."
            )
            .Executar();

        if (!resultadoValidacao.DadosValidos)
        {
            erroSistema = new ErroSistema()
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar(
                    "E000A",
                    new Dictionary<string, string>
                    {
                        ["%mensagem"] = resultadoValidacao.Mensagem,
                    }
                )
            };

            return false;
        }

        erroSistema = null;
        return true;
    }

    private static DateTime? _ObterUltimaParcelaProcessadaFilial(Input input, EnterpriseDBContext dbContext)
    {
        // The subquery reads the branch code of the CIAP being reversed, and the outer query takes
        // the greatest MesAnoCalculo among that branch's processed rows. When called from the rule
        // above, the final First has at least one row, because the CIAP itself is processed and
        // belongs to that branch.
        return dbContext.ControleCreditoIcmsAtivoPermanente
            .Where(p => p.Processado)
            .Where(p => p.CodigoFilial == dbContext.ControleCreditoIcmsAtivoPermanente.Where(q => q.Oid == input.CiapOid).Select(q => q.CodigoFilial).First())
            .OrderByDescending(p => p.MesAnoCalculo)
            .Select(p => p.MesAnoCalculo)
            .First();
    }

    /// <summary>
    /// A static delegate wrapped in MemoizeOneArgument, keyed on the (CIAP oid, context) tuple that
    /// both CIAP validation rules pass in.
    /// </summary>
    private static readonly Func<(int ciapOid, EnterpriseDBContext dbContext), ControleCreditoIcmsAtivoPermanente> _ObterCiap =
        new MemoizeOneArgument<(int ciapOid, EnterpriseDBContext dbContext), ControleCreditoIcmsAtivoPermanente>(p =>
        {
            var (ciapOid, dbContext) = p;

            return dbContext.ControleCreditoIcmsAtivoPermanente.Where(p => p.Oid == ciapOid).FirstOrDefault();
        })
        .Memoize();

    private static bool _VerificarCiapContabilizado(Input input, EnterpriseDBContext dbContext)
    {
        // A CIAP counts as already accounted when any of its MovimentacoesAtivoFixo rows has a
        // MovimentoContabilOid above 7.
        return dbContext.MovimentacoesAtivoFixo
            .Where(p => p.CiapOid == input.CiapOid)
            .Where(p => p.MovimentoContabilOid > 7)
            .Any()
            ;
    }

    public record Input
    {
        public int CiapOid { get; set; }
        public int UsuarioOid { get; set; }
        public bool Reprocessar { get; set; }
    }

    public record Output
    {
        public bool Estornado { get; set; }
    }
}
