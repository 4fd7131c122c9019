/*
 * Lists the codes of products on incoming invoice items whose arrival date falls in a given range
 * and that pass a fixed set of invoice, item and branch filters. Each entry point copies the range
 * into instance fields and then builds its raw SQL, which reads those fields as parameters.
 * Executar1 loads the items with their product and collects the codes in C#, while Executar2
 * selects product rows directly. Both return failures as a result value instead of throwing.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.CustoMedio
{
    using Enterprise.Models; // aqui dentro: a entidade Produto vem antes do namespace Enterprise.UseCases.Produto
    public class BuscarProdutosParaCalculoCustoMedio
    {
        public record Input
        {
            public DateTime DataInicial { get; set; }
            public DateTime DataFinal { get; set; }
        }
        public record Output
        {
            public List<string> CodigosProdutos { get; set; }
        }

        /// <summary>
        /// Each Executar method sets these just before building its SQL, because the interpolated
        /// SQL reads them at the moment it is created; calling a _ObterSql method on its own uses
        /// whatever range was stored last.
        /// </summary>
        private DateTime _dataInicial;
        private DateTime _dataFinal;

        public ResultadoOperacao<Output> Executar1(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                _dataInicial = input.DataInicial;
                _dataFinal = input.DataFinal;
                // FromSql turns each interpolated value into a database parameter, Include loads
                // the related product so its code can be read, and AsNoTracking skips change
                // tracking since nothing is saved.
                List<ItemNotaFiscalEntrada> dtosResultset = dbContext.ItensNotasFiscaisEntradas.FromSql(_ObterSql1())
                .Include(i => i.Produto).AsNoTracking().ToList();

                var codigosProdutos = new List<string>();
                foreach (ItemNotaFiscalEntrada item in dtosResultset)
                {
                    // Skips items with no product or an empty code and keeps each code once, in
                    // first-seen order; for example, items with codes A, B, A and null give [A,
                    // B].
                    if (!string.IsNullOrEmpty(item.Produto?.Codigo) && !codigosProdutos.Contains(item.Produto.Codigo))
                        codigosProdutos.Add(item.Produto.Codigo);
                }
                return ResultadoOperacao<Output>.Sucesso(new Output() { CodigosProdutos = codigosProdutos });
            }
            catch (Exception ex)
            {
                // Any failure, including a database error, becomes the helper's failure result
                // instead of reaching the caller.
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        public ResultadoOperacao<Output> Executar2(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                _dataInicial = input.DataInicial;
                _dataFinal = input.DataFinal;
                // Distinct is applied to the query before ToList, so it is composed over the raw
                // SQL and a product matched by several items collapses to one row.
                List<Produto> dtosResultsetProdutos = dbContext.Produtos.FromSql(_ObterSql2())
                .AsNoTracking().Distinct().ToList();

                return ResultadoOperacao<Output>.Sucesso(new Output() { CodigosProdutos = dtosResultsetProdutos.Select(p => p.Codigo).ToList() });
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        /// <summary>
        /// Uses the same joins and filters as _ObterSql1 but returns product columns, so the rows
        /// map to Produto; the arrival date bounds include both ends, so an item arriving exactly
        /// at DataInicial or DataFinal is kept.
        /// </summary>
        public FormattableString _ObterSql2()
        {
            return $@"
            SELECT pr.*
            FROM itnfentcad It
            JOIN nfentracad nf ON nf.numord=it.numord
            JOIN produtocad pr ON it.codpro=pr.codpro
            JOIN itnfentcomplemento itc ON it.numord=itc.numord
            AND it.item=itc.item
            JOIN FilialCad FL ON FL.Filial = NF.Filial
            LEFT JOIN ESTADOSCAD EST ON LTRIM(RTRIM(EST.SIGLA)) IN
            (SELECT SIGLA
            FROM PROVINCIA P,
                    CIDADE C,
                    ENDERECO E,
                    classificacao cl
            WHERE e.rcidade = c.oid
                AND c.rprovincia = p.oid
                AND e.ritem = FL.OID
                AND (cl.ritem = e.oid
                    AND cl.rcategoria = 1068))
            JOIN tpo_r tpo ON tpo.hierarquianumero=nf.tpo
            WHERE nf.atualiz=1
            AND (nf.est = '1'
                OR nf.est = '3')
            AND nf.dtcancel IS NULL
            AND it.AtuCusto<>1
            AND it.AtuaItem=1
            AND it.dtcheg >= {_dataInicial}
            AND it.dtcheg <= {_dataFinal}
            AND it.filial in
                (SELECT f.Filial
                FROM FilialCad f
                WHERE f.CodEmpresa = '88'
                AND f.oid not in
                    (SELECT ad.ritem
                    FROM aditivo ad
                    JOIN DADOADICIONAL D ON AD.RDEFINICAO = D.OID
                    LEFT  JOIN CATEGORIA C ON D.RTIPO = C.OID
                    WHERE (isnull(c.nomeinterno, '') = ('FILIAL_MARKETPLACE')
                            OR ad.rdefinicao = 39151)
                        AND rtrim(upper(ad.svalor))='S'))
            
                ";
        }

        /// <summary>
        /// Keeps item rows from non-cancelled invoices with atualiz 1 and status '1' or '3', whose
        /// item has AtuCusto other than 1 and AtuaItem 1, limited to branches of company code '88'
        /// that lack an additive with value 'S' under the marketplace category or definition 39151.
        /// </summary>
        public FormattableString _ObterSql1()
        {
            return $@"
            SELECT it.*
            FROM itnfentcad It
            JOIN nfentracad nf ON nf.numord=it.numord
            JOIN produtocad pr ON it.codpro=pr.codpro
            JOIN itnfentcomplemento itc ON it.numord=itc.numord
            AND it.item=itc.item
            JOIN FilialCad FL ON FL.Filial = NF.Filial
            LEFT JOIN ESTADOSCAD EST ON LTRIM(RTRIM(EST.SIGLA)) IN
            (SELECT SIGLA
            FROM PROVINCIA P,
                    CIDADE C,
                    ENDERECO E,
                    classificacao cl
            WHERE e.rcidade = c.oid
                AND c.rprovincia = p.oid
                AND e.ritem = FL.OID
                AND (cl.ritem = e.oid
                    AND cl.rcategoria = 1068))
            JOIN tpo_r tpo ON tpo.hierarquianumero=nf.tpo
            WHERE nf.atualiz=1
            AND (nf.est = '1'
                OR nf.est = '3')
            AND nf.dtcancel IS NULL
            AND it.AtuCusto<>1
            AND it.AtuaItem=1
            AND it.dtcheg >= {_dataInicial}
            AND it.dtcheg <= {_dataFinal}
            AND it.filial in
                (SELECT f.Filial
                FROM FilialCad f
                WHERE f.CodEmpresa = '88'
                AND f.oid not in
                    (SELECT ad.ritem
                    FROM aditivo ad
                    JOIN DADOADICIONAL D ON AD.RDEFINICAO = D.OID
                    LEFT  JOIN CATEGORIA C ON D.RTIPO = C.OID
                    WHERE (isnull(c.nomeinterno, '') = ('FILIAL_MARKETPLACE')
                            OR ad.rdefinicao = 39151)
                        AND rtrim(upper(ad.svalor))='S'))
            
                ";
        }
    }
}
