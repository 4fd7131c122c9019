/*
 * Looks up rows of FONTERECEITA (Id, Codigo, Nome) by optional filters and returns them as a list.
 * Executar stores the database context, then passes a validation delegate (input must not be null)
 * and a query delegate to ExecutarParaObterResultadoOperacao, which builds the ResultadoOperacao.
 * The query is assembled with SqlTextBuilder, which also collects the SQL parameters. Branch and
 * seller codes filter through link rows in FONTERECEITAVINCULO rather than columns of the main
 * table.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.FonteReceita
{
    public class ListarFontesDeReceita
    {
        protected EnterpriseDBContext _dbContext;

        public ResultadoOperacao<List<ListarFontesDeReceitaOutput>> Executar(ListarFontesDeReceitaInput input, EnterpriseDBContext dbContext)
        {
            // Kept in a field because the query delegate reads it from there; it is overwritten on
            // every call, so the instance holds the context of the most recent call.
            _dbContext = dbContext;

            return ExecutarParaObterResultadoOperacao.Executar(input, _ => _ExecutarValidacoes(input), _ => _ContinuarAposValidacoes(input));
        }

        private ResultadoValidacao<bool> _ExecutarValidacoes(ListarFontesDeReceitaInput input)
        {
            var resultadoValidacao = new PipelineValidacoes<bool>(true)

                .Adicionar(_ => input != null, "Input não foi informado.")

                .Executar();

            return resultadoValidacao;
        }

        public List<ListarFontesDeReceitaOutput> _ContinuarAposValidacoes(ListarFontesDeReceitaInput input)
        {
            var builder = new SqlTextBuilder();

            builder.Adicionar("SELECT F.Id, F.Codigo, F.Nome ");
            builder.Adicionar("FROM FONTERECEITA F ");
            // The always-true condition lets every filter below start with AND, whichever of them
            // end up being added.
            builder.Adicionar("WHERE 1=1 ");

            builder.AdicionarAndCondicaoID("F.Id", input.FonteReceitaId);
            builder.AdicionarAndCondicao("F.Codigo", input.Codigo, "=");
            // Codigo is compared with "=", while Nome is compared with LIKE.
            builder.AdicionarAndCondicao("F.Nome", input.Nome, "LIKE");

            // The EXISTS subquery is added when at least one code is non-blank; a source is kept
            // when any link row of it matches the given branch and/or seller.
            if (!string.IsNullOrWhiteSpace(input.CodigoFilial) || !string.IsNullOrWhiteSpace(input.CodigoVendedor))
            {
                builder.Adicionar("AND EXISTS(SELECT 1 FROM FONTERECEITAVINCULO FV")
                       .Adicionar("           WHERE FV.IDFONTERECEITA = F.ID")
                       .AdicionarAnd("           " + SqlHelper.ToSqlWhere("FV.FILIAL", input.CodigoFilial, builder.ParametrosSql))
                       .AdicionarAnd("           " + SqlHelper.ToSqlWhere("FV.CODVEND", input.CodigoVendedor, builder.ParametrosSql))
                       .Concatenar(")");
            }

            // Results are ordered by name, with code breaking ties.
            builder.Adicionar("ORDER BY F.Nome, F.Codigo ");

            var retorno = builder.BuscarDados<ListarFontesDeReceitaOutput>(_dbContext);

            return retorno;
        }
    }

    public record ListarFontesDeReceitaInput
    {
        public int FonteReceitaId { get; set; }
        public string Nome { get; set; }
        public string Codigo { get; set; }
        public string CodigoVendedor { get; set; }
        public string CodigoFilial { get; set; }
    }

    public record ListarFontesDeReceitaOutput
    {
        public int Id { get; set; }
        public int FonteReceitaId { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
    }
}
