/*
 * Reads the branches flagged as distribution centers by joining each branch to its additive rows.
 * It returns them in a success result, or turns any exception into a failure result through
 * ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Oids;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.CentroDeDistribuicao
{
    // Lista as filiais marcadas como centro de distribuição (dado adicional CENTRO_DISTRIBUICAO da filial = "S").
    public class ListarCentrosDeDistribuicao
    {
        public ResultadoOperacao<Output> Executar(EnterpriseDBContext dbContext)
        {
            try
            {
                // ToUpper lets both "s" and "S" count as the flag. Distinct removes repeats when
                // one branch has several matching additive rows. The list is sorted by branch
                // code, not by name.
                var cds = dbContext.Filiais
                    .AsNoTracking()
                    .Join(dbContext.Aditivos, f => f.Oid, a => a.ItemOid, (f, a) => new { Filial = f, Aditivo = a })
                    .Where(p => p.Aditivo.DadoAdicionalOid == Oid.DadoAdicional.Filial.CENTRO_DISTRIBUICAO)
                    .Where(p => p.Aditivo.ValorTexto.ToUpper() == "S")
                    .Select(p => new CentroDeDistribuicaoOutput { Oid = p.Filial.Oid, Nome = p.Filial.Nome, Filial = p.Filial.CodigoFilial })
                    .Distinct()
                    .OrderBy(p => p.Filial)
                    .ToList();

                return new ResultadoOperacao<Output> { Resultado = new Output { CDs = cds }, Status = StatusOperacao.SUCESSO };
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        public record Output
        {
            public List<CentroDeDistribuicaoOutput> CDs { get; set; }
        }

        public record CentroDeDistribuicaoOutput
        {
            /// <summary>
            /// Oid is the branch's own key, while Filial holds its branch code.
            /// </summary>
            public int Oid { get; set; }
            public string Nome { get; set; }
            public string Filial { get; set; }
        }
    }
}
