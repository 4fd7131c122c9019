/*
 * Lists rows of CAIXABANCARIA_R, which are cash boxes (tipo 2) and current accounts (tipo 1),
 * either as a full list through Executar or as one page through ExecutarPaginado. Both entry
 * points run the same validation pipeline. They then build a single SQL statement with
 * _MontarSelect and fetch it through SqlQueryBuilder. The injected authorization service has two
 * jobs: it checks the user's access to the requested branches, and it supplies the branch Oids
 * that restrict the results. The input flags decide which joins and columns are added, and the
 * filled filters become WHERE conditions.
 */
using System;
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Utils;
using Enterprise.Validacoes;
using GalraRo.Core;
using Enterprise.UseCases.Seguranca;

namespace Enterprise.UseCases.CaixaBancaria
{
    public class ListarContasCorrentesECaixas
    {
        /// <summary>
        /// Used twice per call: in the validation pipeline for branch access, and in _MontarSelect
        /// to fetch the authorized branch Oids.
        /// </summary>
        readonly IAutorizacaoUsuarioServices _autorizacaoUsuario;

        #region Construtor

        public ListarContasCorrentesECaixas(IAutorizacaoUsuarioServices autorizacaoUsuarioServices)
        {
            _autorizacaoUsuario = autorizacaoUsuarioServices;
        }

        #endregion

        #region Partes públicas

        /// <summary>
        /// Passes the validation and the unpaged search as delegates to
        /// ExecutarParaObterResultadoOperacao.Executar; both lambdas ignore _input and use the
        /// captured input and dbContext.
        /// </summary>
        public ResultadoOperacao<List<ListarContasCorrentesECaixasOutput>> Executar(ListarContasCorrentesECaixasInput input, EnterpriseDBContext dbContext)
        {
            return ExecutarParaObterResultadoOperacao.Executar(input
                                                             , _input => _ExecutarValidacoes(input, dbContext)
                                                             , _input => _BuscarNoBanco(input, dbContext));
        }

        /// <summary>
        /// Identical to Executar except that the search delegate is the paged one.
        /// </summary>
        public ResultadoOperacao<PagedResult<ListarContasCorrentesECaixasOutput>> ExecutarPaginado(ListarContasCorrentesECaixasInput input, EnterpriseDBContext dbContext)
        {
            return ExecutarParaObterResultadoOperacao.Executar(input
                                                             , _input => _ExecutarValidacoes(input, dbContext)
                                                             , _input => _BuscarNoBancoPaginado(input, dbContext));
        }

        /// <summary>
        /// Enforces these rules: ApenasCaixas and ApenasContasCorrentes are mutually exclusive, and
        /// bank/agency ordering is rejected in caixa-only mode. Caixa-superior filters are rejected
        /// in account-only mode, where alias S is never joined. Agency/bank filters are rejected in
        /// caixa-only mode, where AG and BA are never joined. An Oid of 7 or less counts as "not
        /// informed". For example, ApenasCaixas with AgenciaOid 10 fails.
        /// </summary>
        private ResultadoValidacao<bool> _ExecutarValidacoes(ListarContasCorrentesECaixasInput input, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<bool>(true)
                .Adicionar(_ => input != null, "Input não foi informado.")
                .Adicionar(_ => Validadores.ValidarOIDs(input?.FilialOid), "FilialOid possui Oid inválido.")
                .Adicionar(_ => _autorizacaoUsuario.ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline(input?.FilialOid))
                .Adicionar(_ => !input.ApenasCaixas || !input.ApenasContasCorrentes, "Apenas caixas e Apenas contas correntes não podem ser ativados juntos.")
                .Adicionar(_ => !input.ApenasCaixas || !input.OrdenarContasPorBancoAgencia, "OrdenarContasPorBancoAgencia inválido para apenas caixas.")
                .Adicionar(_ => !input.ApenasContasCorrentes || (input.CaixaSuperiorOid <= 7 && string.IsNullOrWhiteSpace(input.CaixaSuperiorNome)),
                                "Para ApenasContasCorrentes não informe caixa superior.")
                .Adicionar(_ => !input.ApenasCaixas || (input.AgenciaOid <= 7 && string.IsNullOrWhiteSpace(input.AgenciaNome ?? input.AgenciaCodigo ?? "")
                                                                              && input.BancoOid <= 7 && string.IsNullOrWhiteSpace(input.BancoNome ?? input.BancoCodigo ?? "")), 
                                                        "Para ApenasCaixas não informe agência/banco.")
                .Executar();
        }

        #endregion

        #region Partes privadas

        public PagedResult<ListarContasCorrentesECaixasOutput> _BuscarNoBancoPaginado(ListarContasCorrentesECaixasInput input, EnterpriseDBContext dbContext)
        {
            // Missing page number defaults to 1 and missing page size to 100.
            var pagina = input.NumeroPagina.HasValue ? input.NumeroPagina.Value : 1;
            var tamanhoPagina = input.TamanhoPagina.HasValue ? input.TamanhoPagina.Value : 100;

            var sql = new SqlQueryBuilder();
            // Passing true lets _MontarSelect add the DataHoraConsulta cutoff.
            _MontarSelect(input, sql, true);

            var queryResult = sql.BuscarDadosPaginados<ListarContasCorrentesECaixasOutput>(pagina, tamanhoPagina, dbContext);

            return queryResult;
        }

        public List<ListarContasCorrentesECaixasOutput> _BuscarNoBanco(ListarContasCorrentesECaixasInput input, EnterpriseDBContext dbContext)
        {
            var sql = new SqlQueryBuilder();
            // Passing false means DataHoraConsulta is ignored for unpaged searches.
            _MontarSelect(input, sql, false);

            var listaContasCorrentesECaixas = sql.BuscarDados<ListarContasCorrentesECaixasOutput>(dbContext);

            return listaContasCorrentesECaixas;
        }

        /// <summary>
        /// Appends SELECT, FROM, WHERE and ORDER BY parts to the caller's builder and returns
        /// nothing. The caller runs the query.
        /// </summary>
        public void _MontarSelect(ListarContasCorrentesECaixasInput input, SqlQueryBuilder sql, bool paginado)
        {
            // Fetched before building so that the IN condition on CB.RITEM can limit rows to these
            // branches.
            var filiaisAutorizadas = _autorizacaoUsuario.ObterOidsFiliaisAutorizadasNaEmpresa(input?.FilialOid);

            // TIPO 1 => Conta    TIPO 2 => Caixa
            int tipo = input.ApenasContasCorrentes ? 1 : input.ApenasCaixas ? 2 : 0;

            #region Parte "SELECT", "FROM", "INNER JOINs", caixa
            // Tipo is returned as the text 'Caixa' or 'Conta'; any other value is cast to VARCHAR.
            // Because the base column list ends at Tipo, each optional block below starts by
            // adding a comma.
            sql.AddSelect("SELECT CB.Oid, CB.Nome, CB.Codigo, CB.RITEM AS FilialOid, ")
               .AddSelect("(CASE WHEN CB.TIPO = 2 THEN 'Caixa' WHEN CB.Tipo = 1 THEN 'Conta' ELSE CAST(CB.TIPO AS VARCHAR) END) AS Tipo")

               .AddFrom("FROM CAIXABANCARIA_R CB (NOLOCK) ")

               // Dessa forma ignora caixas e contas correntes criadas pelo sistema.
               .AddWhere("WHERE CB.OID > 7");

            // Por padrão ou se apenas contas correntes estiverem ativas adiciona agências e bancos ao select.
            if (input.ApenasContasCorrentes || !input.ApenasCaixas)
            {
                // Agency is joined only for tipo 1, and bank is reached through the agency's
                // RESCOPO. Caixa rows therefore get null agency and bank columns, and AgenciaOid
                // is RESCOPO only for accounts.
                sql.AddSelect(",", true)
                   .AddSelect("AG.NOME AS AgenciaNome, BA.NOME AS BancoNome, AG.CODIGO AS AgenciaCodigo, BA.CODIGO AS BancoCodigo, ")
                   .AddSelect("(CASE WHEN CB.TIPO = 1 THEN CB.RESCOPO ELSE NULL END) AS AgenciaOid, BA.OID AS BancoOid")

                   .AddFrom(" LEFT JOIN ITEM AG (NOLOCK) ON CB.RESCOPO = AG.OID AND CB.TIPO = 1 ")
                   .AddFrom(" LEFT JOIN ITEM BA (NOLOCK) ON AG.RESCOPO = BA.OID ");
            }

            // Verifica se apenasCaixas está setado ou se apenasContasCorrentes está setado como false
            if (input.ApenasCaixas || !input.ApenasContasCorrentes)
            {
                // Joins the superior caixa only for tipo 2 rows. It skips system rows (Oid 7 or
                // less) and a row pointing to itself.
                sql.AddSelect(",", true)
                   .AddSelect("(CASE WHEN CB.TIPO = 2 THEN CB.RESCOPO ELSE NULL END) AS CaixaSuperiorOid, S.NOME AS CaixaSuperiorNome")

                   .AddFrom(" LEFT JOIN CAIXABANCARIA_R S (NOLOCK) ON S.OID = CB.RESCOPO AND CB.TIPO = 2 AND S.OID > 7 AND S.OID != CB.OID ");
            }
            #endregion

            #region parte 'WHERE'

            // tipo is 1 for ApenasContasCorrentes, 2 for ApenasCaixas and otherwise 0.
            sql.AddWhereCondicao("CB.TIPO", tipo, "=");
            sql.AddWhereCondicao("CB.NOME", input.Nome, "LIKE");
            sql.AddWhereCondicao("CB.CODIGO", input.Codigo, "LIKE");
            // Oid filters go through AddWhereCondicaoOID, while text filters use LIKE through
            // AddWhereCondicao.
            sql.AddWhereCondicaoOID("CB.OID", input.Oid);

            // 'WHERE' caso o usuário envie algum campo referente ao caixa superior
            sql.AddWhereCondicaoOID("CB.RESCOPO", input.CaixaSuperiorOid);
            // References alias S, which exists only when ApenasContasCorrentes is off. The
            // validation keeps this filter blank in that mode.
            sql.AddWhereCondicao("S.NOME", input.CaixaSuperiorNome, "LIKE");

            // 'WHERE' caso o usuário envie algum campo referente a 'AGENCIA' ou 'BANCO'
            sql.AddWhereCondicaoOID("AG.OID", input.AgenciaOid);
            // AG and BA exist only when ApenasCaixas is off. The validation keeps these six
            // filters empty in caixa-only mode.
            sql.AddWhereCondicaoOID("BA.OID", input.BancoOid);
            sql.AddWhereCondicao("AG.NOME", input.AgenciaNome, "LIKE");
            sql.AddWhereCondicao("BA.NOME", input.BancoNome, "LIKE");
            sql.AddWhereCondicao("AG.CODIGO", input.AgenciaCodigo, "LIKE");
            sql.AddWhereCondicao("BA.CODIGO", input.BancoCodigo, "LIKE");

            // Restricts results to the branches the authorization service returned for
            // input.FilialOid.
            sql.AddWhereCondicaoIn("CB.RITEM", filiaisAutorizadas);

            // Caso seja paginado, já vê se a data e hora da pesquisa possui valor
            if (paginado && input.DataHoraConsulta.PossuiValor())
            {
                // Bound as a parameter and applied only to paged searches. Rows created after the
                // first query's timestamp are excluded, so later pages are computed over the same
                // set.
                sql.ParametrosSql.Add("@DataHoraConsulta", input.DataHoraConsulta);
                sql.AddWhere("AND CB.CRIADOEM <= @DataHoraConsulta");
            }
            #endregion

            #region parte 'ORDER BY'

            // Accounts (tipo 1) come before caixas (tipo 2). The bank and agency keys are null for
            // caixas, so caixas fall through to name order. CB.OID is the final tie-breaker in
            // both branches, which keeps the order deterministic across pages.
            if (input.OrdenarContasPorBancoAgencia)
            {
                // Ordena os dados por tipo, banco, agência e nome.
                sql.AddOrderBy("ORDER BY CB.TIPO, (CASE WHEN CB.TIPO = 1 THEN BA.NOME END), ")
                   .AddOrderBy("         (CASE WHEN CB.TIPO = 1 THEN BA.OID END),")
                   .AddOrderBy("         (CASE WHEN CB.TIPO = 1 THEN AG.NOME END),")
                   .AddOrderBy("         (CASE WHEN CB.TIPO = 1 THEN AG.OID END),")
                   .AddOrderBy("         CB.NOME, CB.OID");
            }
            else
            {
                // Ordena apenas por nome.
                sql.AddOrderBy("ORDER BY CB.NOME, CB.OID");
            }
            #endregion
        }

        #endregion
    }

    /// <summary>
    /// Filters and flags for ListarContasCorrentesECaixas; every unset field leaves its condition
    /// out or falls back to a default.
    /// </summary>
    public record ListarContasCorrentesECaixasInput
    {
        // Recebe as informações da conta corrente e/ou caixa para filtrar a pesquisa.
        public int Oid { get; set; }
        public string Nome { get; set; }
        public string Codigo { get; set; }
        public string AgenciaNome { get; set; }
        public string AgenciaCodigo { get; set; }
        public int AgenciaOid { get; set; }
        public string BancoNome { get; set; }
        public string BancoCodigo { get; set; }
        public int BancoOid { get; set; }
        public int CaixaSuperiorOid { get; set; }
        public string CaixaSuperiorNome { get; set; }
        /// <summary>
        /// Checked by Validadores.ValidarOIDs and by the access check, then passed to the
        /// authorization service to get the allowed branches.
        /// </summary>
        public int[] FilialOid { get; set; }

        // Caso apenas caixa seja 'TRUE' retorna apenas caixas
        // Caso apenas contas correntes seja 'TRUE' retorna apenas contas correntes
        // Nos demais casos retorna caixa e conta corrente.
        public bool ApenasCaixas { get; set; }
        /// <summary>
        /// Setting both flags fails validation.
        /// </summary>
        public bool ApenasContasCorrentes { get; set; }
        /// <summary>
        /// Rejected together with ApenasCaixas.
        /// </summary>
        public bool OrdenarContasPorBancoAgencia { get; set; }

        // Passa o número da página e o tamanho de página.
        public int? NumeroPagina { get; set; }
        /// <summary>
        /// Read only by the paged path, which uses 100 when this is null.
        /// </summary>
        public int? TamanhoPagina { get; set; }
        /// <summary>
        /// Used only when paginated and PossuiValor() is true.
        /// </summary>
        public DateTime? DataHoraConsulta { get; set; }
    }
}
