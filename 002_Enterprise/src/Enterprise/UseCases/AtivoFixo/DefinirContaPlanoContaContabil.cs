/*
 * Looks up, for a given TPO, branch and chart of accounts, the debit account and the value-source
 * item recorded in the TpoContabiliza rows. Executar first runs the input rules, and only if they
 * pass does it query the database context it was given. The query joins TpoContabiliza to Itens
 * twice, once for the value source and once for the debit account, then left-joins the fixed-asset
 * accounts. It filters the rows and returns at most one. Validation failures and any thrown
 * exception come back as failed ResultadoOperacao values instead of propagating.
 */
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Enterprise.UseCases.AtivoFixo;

public class DefinirContaPlanoContaContabil : IDefinirContaPlanoContaContabil
{
    public record Input
    {
        public int TpoOid { get; set; }
        public int FilialOid { get; set; }
        public int PlanoContaContabilOid { get; set; }
    }

    public record Output
    {
        public int Oid { get; set; }
        public TipoContaAtivoFixo? TipoContaAtivoFixo { get; set; }
        public string? Nome { get; set; }
        public string? FonteValor { get; set; }
    }

    /// <summary>
    /// The caller owns dbContext. This method only reads from it.
    /// </summary>
    public ResultadoOperacao<Output> Executar 
    (
        Input input, 
        EnterpriseDBContext dbContext
    )
    {
        try
        {
            // Validation runs before any database access, so invalid ids never reach the query.
            if (!_ExecutarValidacoes(input, out var erroSistema)) 
                return ResultadoOperacao<Output>.Falha(erroSistema);
            // The success result may wrap a null Output, because FirstOrDefault yields null when
            // no row matches.
            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
        }
        catch (Exception e)
        {
            // Any exception, including database errors raised while the query runs, is turned into
            // a failure result here.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
        }
    }

    private static bool _ExecutarValidacoes
    (
        Input input,
        out ErroSistema erroSistema
    )
    {
        // Each id must be strictly greater than 7. For example, FilialOid = 7 fails and FilialOid
        // = 8 passes.
        var pipeline = new PipelineValidacoes<Input>(input);

        //executar as validacoes aqui
        var resultado = pipeline
            .Adicionar(p => p is not null, $"Dados de entrada inválidos.")
            .Adicionar(p => p.TpoOid > 7,$"O OID do TPO deve ser maior que {7}.")
            .Adicionar(p => p.FilialOid > 7, $"O OID da filial deve ser maior que {7}.")
            .Adicionar(p => p.PlanoContaContabilOid > 7, $"O OID do plano de conta contábil deve ser maior que {7}.")
            .Executar();

        if (!resultado.DadosValidos)
        {
            // Every rule failure uses code E000A. The pipeline message fills the %mensagem
            // placeholder of that code's text.
            erroSistema = new ErroSistema()
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A",
                    new Dictionary<string, string>()
                    {
                        ["%mensagem"] = resultado.Mensagem
                    })
            };
            return false;
        }

        // On success the out parameter is null, and callers only read it when false is returned.
        erroSistema = null;
        return true;
    }

    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        // This is an inner join, so rows whose FonteValorOid matches no item are dropped. The cast
        // makes the key type match item.Oid.
        var tpoContabilizaJoinItemFonteValor = dbContext.TpoContabiliza.Join(
            dbContext.Itens,
            tpoContabiliza => (int)tpoContabiliza.FonteValorOid,
            item => item.Oid,
            (tpoContabiliza, fonteValor) => new { tpoContabiliza, fonteValor }
        );

        // A second inner join on Itens fetches the debit-account item, so rows without one are
        // also dropped.
        var tpoContabilizaJoinItemFonteValorJoinItemContaADebito =
            tpoContabilizaJoinItemFonteValor.Join
            (
                dbContext.Itens,
                fonteValorSubset => fonteValorSubset.tpoContabiliza.ContaADebitoOid,
                item => item.Oid,
                (fonteValorSubset, contaADebitoSubset) => new
                {
                    fonteValorSubset.tpoContabiliza,
                    fonteValorSubset.fonteValor,
                    contaADebitoSubset
                }
            );

        // GroupJoin with DefaultIfEmpty and SelectMany forms a left join. A row with no matching
        // fixed-asset account is kept with contaAtivoFixo empty.
        var subset = tpoContabilizaJoinItemFonteValorJoinItemContaADebito.GroupJoin
        (
            dbContext.ContasAtivoFixo,
            contaADebitoSubset => contaADebitoSubset.tpoContabiliza.ContaADebitoOid,
            contaAtivoFixo => contaAtivoFixo.ContaContabilOid,
            (contaADebitoSubsetProperty, contasAtivoFixo) => new
            {
                contaADebitoSubsetProperty.tpoContabiliza,
                contaADebitoSubsetProperty.fonteValor,
                contaADebitoSubsetProperty.contaADebitoSubset,
                contaAtivoFixo = contasAtivoFixo.DefaultIfEmpty()
            }
        ).SelectMany(p => p.contaAtivoFixo, (p, contaAtivoFixo) => new
        {
            p.tpoContabiliza,
            p.fonteValor,
            p.contaADebitoSubset,
            contaAtivoFixo
        }).Where(p => p.tpoContabiliza.TpoOid == input.TpoOid)
            .Where(p => p.tpoContabiliza.FilialOid == input.FilialOid)
            .Where(p => p.tpoContabiliza.PlanoDeContasOid == input.PlanoContaContabilOid)
            .Where(p =>
                new[] { FonteValor.DocumentoOrigemAVista, FonteValor.DocumentoOrigemAPrazo }.Contains(
                    p.tpoContabiliza.FonteValorOid))
            .OrderBy(p => p.tpoContabiliza.FonteValorOid);

        // Only the first row is mapped. Because of the OrderBy, that is the lowest FonteValorOid
        // among the two allowed sources. TrimEnd strips trailing blanks from the item names.
        return subset.Select(p => new Output()
        {
                Oid = p.tpoContabiliza.ContaADebitoOid, TipoContaAtivoFixo = p.contaAtivoFixo.Tipo, Nome = p.contaADebitoSubset.Nome.TrimEnd(),
                FonteValor = p.fonteValor.Nome.TrimEnd(),
            }
        ).FirstOrDefault();
    }
}
