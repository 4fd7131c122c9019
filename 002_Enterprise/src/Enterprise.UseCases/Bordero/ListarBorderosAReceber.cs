/*
 * Lists rows of BORDEROARECEBER_R, either as a full list or as one page, by filling a
 * SqlTextBuilder with a SELECT whose filters come from the input. Both public entry points store
 * the given database context in a field, then pass validation and the query to
 * ExecutarParaObterResultadoOperacao.Executar. The validation pipeline checks the input, the
 * user's access to the requested branches and whether exact and range filters are combined.
 * _MontarSelect builds the query text for both modes, and the paged flag only adds a cutoff on
 * creation time.
 */
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.UseCases.Seguranca;
using Enterprise.Utils;
using Enterprise.Validacoes;
using GalraRo.Core;

namespace Enterprise.UseCases.Bordero
{
    public class ListarBorderosAReceber
    {
        /// <summary>
        /// Set by Executar or ExecutarPaginado before the query runs. _BuscarNoBanco and
        /// _BuscarNoBancoPaginado read it, so calling them directly needs that assignment first.
        /// </summary>
        protected EnterpriseDBContext _dbContext;
        private readonly IAutorizacaoUsuarioServices? _autorizacaoUsuario;

        public ListarBorderosAReceber(IAutorizacaoUsuarioServices? autorizacaoUsuarioServices)
        {
            _autorizacaoUsuario = autorizacaoUsuarioServices;
        }

        public ResultadoOperacao<List<ListarBorderosAReceberOutput>> Executar(ListarBorderosAReceberInput input, EnterpriseDBContext dbContext)
        {
            _dbContext = dbContext;
            return ExecutarParaObterResultadoOperacao.Executar(
               input: input,
               executarValidacoes: _ => this._ExecutarValidacoes(input),
               funcaoOperacao: _ => this._BuscarNoBanco(input)
            );
        }

        public ResultadoOperacao<PagedResult<ListarBorderosAReceberOutput>> ExecutarPaginado(ListarBorderosAReceberInput input, EnterpriseDBContext dbContext)
        {
            _dbContext = dbContext;
            return ExecutarParaObterResultadoOperacao.Executar(
               input: input,
               executarValidacoes: _ => this._ExecutarValidacoes(input),
               funcaoOperacao: _ => this._BuscarNoBancoPaginado(input)
            );
        }

        /// <summary>
        /// Each rule pairs a condition with its message. Exact and range filters exclude each
        /// other: Numero 5 with NumeroInicial 1 fails, while Numero 0 with a 1..10 range passes.
        /// Numbers are capped at 999999 because _MontarSelect pads them to six characters.
        /// </summary>
        private ResultadoValidacao<bool> _ExecutarValidacoes(ListarBorderosAReceberInput input)
        {
            return new PipelineValidacoes<bool>(true)
                .Adicionar(_ => input != null, "Input não foi informado.")
                .Adicionar(_ => this._autorizacaoUsuario.ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline(input?.FilialOid))
                .Adicionar(_ => input.Numero <= 0 || (input.NumeroInicial == 0 && input.NumeroFinal == 0), "Número e Número Inicial e Final não podem ser informados juntos.")
                .Adicionar(_ => input.Numero >= 0 && input.Numero <= 999999, "Número é inválido.")
                .Adicionar(_ => input.NumeroInicial >= 0 && input.NumeroInicial <= 999999, "Número Inicial é inválido.")
                .Adicionar(_ => input.NumeroFinal >= 0 && input.NumeroFinal <= 999999, "Número Final é inválido.")
                .Adicionar(_ => !input.DataBordero.PossuiValor() || (!input.DataBorderoInicial.PossuiValor() && !input.DataBorderoFinal.PossuiValor()), "Data Borderô e Data Inicial e Final não podem ser informadas juntos.")
                .Adicionar(_ => Validadores.ValidarPeriodo(input.DataBorderoInicial, input.DataBorderoFinal), "Data Borderô Inicial não pode ser maior que Data Borderô Final.")
                .Adicionar(_ => Validadores.ValidarFaixaNumeracao(input.NumeroInicial, input.NumeroFinal), "Número Inicial não pode ser maior que Número Final.")
                .Executar();
        }

        public PagedResult<ListarBorderosAReceberOutput> _BuscarNoBancoPaginado(ListarBorderosAReceberInput input)
        {
            // A missing page number becomes 1 and a missing page size becomes 100.
            var numeroPagina = input.NumeroPagina.HasValue ? input.NumeroPagina.Value : 1;
            var tamanhoPagina = input.TamanhoPagina.HasValue ? input.TamanhoPagina.Value : 100;

            SqlTextBuilder sql = new();
            this._MontarSelect(input, sql, true);

            var pagedResult = sql.BuscarDadosPaginados<ListarBorderosAReceberOutput>(numeroPagina, tamanhoPagina, _dbContext);

            return pagedResult;
        }

        public List<ListarBorderosAReceberOutput> _BuscarNoBanco(ListarBorderosAReceberInput input)
        {
            SqlTextBuilder sql = new();
            this._MontarSelect(input, sql, false);

            var result = sql.BuscarDados<ListarBorderosAReceberOutput>(_dbContext);

            return result;
        }

        public void _MontarSelect(ListarBorderosAReceberInput input, SqlTextBuilder sql, bool paginado)
        {
            // The double CONVERT with style 121 keeps only the yyyy-mm-dd part of CriadoEm, so
            // DataBordero comes back at midnight.
            sql.Adicionar("SELECT B.Oid, B.Nome AS Numero, B.Codigo, CONVERT(DATETIME,CONVERT(VARCHAR(10),B.CriadoEm,121),121) DataBordero, ")
               .Adicionar("CC.Nome ContaCobranca, TC.Nome TipoCobranca ")
               .Adicionar("FROM BORDEROARECEBER_R B (NOLOCK)")
               .Adicionar(" LEFT JOIN ITEM CC (NOLOCK) ON CC.OID = B.RCAIXABANCARIA")
               .Adicionar(" LEFT JOIN ITEM TC (NOLOCK) ON TC.OID = B.RTIPODECOBRANCA")
               .Adicionar("WHERE B.OID > 7")
               .AdicionarAndCondicao("B.RCAIXABANCARIA", input.ContaCobrancaOid, "=")
               .AdicionarAndCondicao("B.RTIPODECOBRANCA", input.TipoCobrancaOid, "=")
               .AdicionarAndCondicao("B.CODIGO", input.Codigo, "=");

            // B.NOME holds the number as text, so the filter value is zero-padded to six digits.
            // For example, 42 becomes "000042", which keeps string comparisons with >= and <= in
            // numeric order. An exact Numero takes precedence over the range, and 0 means not
            // informed.
            if (input.Numero > 0)
            {
                sql.AdicionarAndCondicao("B.NOME", input.Numero.ToString().PadLeft(6, '0'), "=");

            }
            else
            {
                if (input.NumeroInicial > 0)
                {
                    sql.AdicionarAndCondicao("B.NOME", input.NumeroInicial.ToString().PadLeft(6, '0'), ">=");
                }

                if (input.NumeroFinal > 0)
                {
                    sql.AdicionarAndCondicao("B.NOME", input.NumeroFinal.ToString().PadLeft(6, '0'), "<=");
                }
            }

            // A single date is sent as both bounds of the period, truncated to the day, with the
            // same dataFinalSomarMaisUm flag the range branch uses.
            if (input.DataBordero.PossuiValor())
            {
                sql.AdicionarAndCondicaoPeriodo("B.CRIADOEM", input.DataBordero.Value.Truncar(), input.DataBordero.Value.Truncar(), dataFinalSomarMaisUm: true);
            }
            else
            {
                sql.AdicionarAndCondicaoPeriodo("B.CRIADOEM", input.DataBorderoInicial, input.DataBorderoFinal, dataFinalSomarMaisUm: true);
            }

            // In paged mode only, a DataHoraConsulta excludes rows created after it. Passing the
            // same value for every page keeps later inserts from shifting the pages.
            if (paginado && input.DataHoraConsulta.PossuiValor())
            {
                sql.ParametrosSql.Add("@DataHoraConsulta", input.DataHoraConsulta);
                sql.Adicionar("AND B.CRIADOEM <= @DataHoraConsulta");
            }

            // Unless ConsiderarPendentes is set, any row with a UTILIZACAO entry of that
            // RUTILIZADO value is excluded.
            if (!input.ConsiderarPendentes)
            {
                sql.Adicionar("AND NOT EXISTS(SELECT 1 FROM UTILIZACAO U (NOLOCK) WHERE U.RITEM = B.OID AND U.RUTILIZADO = 27625)");
            }

            // Sorts by the padded number as text, so the highest number comes first.
            sql.Adicionar($"ORDER BY B.NOME DESC");
        }
    }
}
