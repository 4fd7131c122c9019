using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;
using GalraRo.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB.Utils;

namespace Enterprise.UseCases.Pessoa
{
    /// <summary>
    /// Lista as Pessoas por uma categoria específica (Cobrador, Coletor, Cliente, Rota, etc).
    /// Retorna somente resultados que estão com o status áctivo.
    /// </summary>
    public record ListarPessoasPorClassificacaoInput : ListarPessoasPorClassificacaoInputSemCategoria
    {
        /// <summary>
        /// O Oid da categoria a ser pesquisada.
        /// </summary>
        public int[] CategoriaClassificacaoOid { get; set; }
    }

    /// <summary>
    /// Lista as Pessoas por uma categoria específica (Cobrador, Coletor, Cliente, Rota, etc).
    /// Retorna somente resultados que estão com o status áctivo.
    /// </summary>
    public record ListarPessoasPorClassificacaoInputSemCategoria
    {
        /// <summary>
        /// Nome da pessoa.
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Razão social da pessoa.
        /// </summary>
        public string RazaoSocial { get; set; }

        /// <summary>
        /// CPF ou CNPJ da pessoa.
        /// </summary>
        public string CpfCnpj { get; set; }

        /// <summary>
        /// Código da pessoa (Oid)
        /// </summary>
        public int Oid { get; set; }

        /// <summary>
        /// Número da página a ser buscada
        /// </summary>
        public int? NumeroPagina { get; set; }

        /// <summary>
        /// Tamanho da página a ser retornada com os dados.
        /// </summary>
        public int? TamanhoPagina { get; set; }

        /// <summary>
        /// Data e Hora da consulta para exibir somente resultados criados até este horário.
        /// Caso este campo não seja informado através de consultas subsequentes, a data pode se desalinhar,
        /// e deixar o usuário confuso.
        /// </summary>
        public DateTime? DataHoraConsulta { get; set; }
    }

    /// <summary>
    /// Lista as Pessoas por uma categoria específica, E pessoas que tenham a classificação de Cliente Kid ou Plus.
    /// Retorna somente resultados que estão com o status áctivo.
    /// Ordenado pelo Nome.
    /// </summary>
    public record ListarPessoasPorClassificacaoOutput
    {
        public int Oid { get; set; }
        public string Nome { get; set; }
        public string RazaoSocial { get; set; }
        public string Codigo { get; set; }
        public string CpfCnpj { get; set; }
    }

    /// <summary>
    /// Both entry points validate the input, then build the same SELECT; only the paged query also
    /// bounds rows by creation time.
    /// </summary>
    public class ListarPessoasPorClassificacao
    {
        protected EnterpriseDBContext _dbContext;

        public ResultadoOperacao<List<ListarPessoasPorClassificacaoOutput>> Executar(ListarPessoasPorClassificacaoInput input, EnterpriseDBContext dbContext)
        {
            // Set on every call before the query runs, because the _BuscarNoBanco methods read the
            // context from this field.
            this._dbContext = dbContext;

            // Validation must come first: _MontarSelect calls ToList on CategoriaClassificacaoOid,
            // which throws when the array is null.
            return ExecutarParaObterResultadoOperacao.Executar
                (input, _ => _ExecutarValidacoes(input),
                        _ => _BuscarNoBanco(input));
        }

        public ResultadoOperacao<PagedResult<ListarPessoasPorClassificacaoOutput>> ExecutarPaginado(ListarPessoasPorClassificacaoInput input, EnterpriseDBContext dbContext)
        {
            this._dbContext = dbContext;

            return ExecutarParaObterResultadoOperacao.Executar
                (input, _ => _ExecutarValidacoes(input),
                        _ => _BuscarNoBancoPaginado(input));
        }

        private ResultadoValidacao<bool> _ExecutarValidacoes(ListarPessoasPorClassificacaoInput input)
        {
            // The ?. makes a null array and an empty array both fail the category rule.
            var validacoes = new PipelineValidacoes<bool>(true)
                                .Adicionar(_ => input != null,
                                    "Input não foi informado.")
                                .Adicionar(_ => input.CategoriaClassificacaoOid?.Length > 0,
                                    "Nenhuma classificação foi informada.");

            return validacoes.Executar();
        }

        public PagedResult<ListarPessoasPorClassificacaoOutput> _BuscarNoBancoPaginado(ListarPessoasPorClassificacaoInput input)
        {
            // Defaults when omitted: page 1, 100 rows per page.
            var NumeroPagina = input.NumeroPagina.HasValue ? input.NumeroPagina.Value : 1;
            var TamanhoPagina = input.TamanhoPagina.HasValue ? input.TamanhoPagina.Value : 100;

            var sql = new SqlTextBuilder();
            _MontarSelect(input, sql, true);

            var resultado = sql.BuscarDadosPaginados<ListarPessoasPorClassificacaoOutput>(NumeroPagina, TamanhoPagina, _dbContext);
            return resultado;
        }

        public List<ListarPessoasPorClassificacaoOutput> _BuscarNoBanco(ListarPessoasPorClassificacaoInput input)
        {
            var sql = new SqlTextBuilder();
            _MontarSelect(input, sql, false);

            var resultado = sql.BuscarDados<ListarPessoasPorClassificacaoOutput>(_dbContext);
            return resultado;
        }

        public void _MontarSelect(ListarPessoasPorClassificacaoInput input, SqlTextBuilder sql, bool paginado)
        {
            // Categories 45 and 46 are removed from the C.RCATEGORIA list and matched on P.CID
            // instead. Example: [3, 45, 7] gives RCATEGORIA IN (3, 7) and P.CID filtered with
            // [45].
            var selectCategorias = input.CategoriaClassificacaoOid.ToList();

            var selectCategoriasClienteRota = selectCategorias.Where(x => x == 45 ||
                                                                 x == 46).ToList();
            selectCategorias = selectCategorias.Where(x => x != 45 &&
                                                           x != 46).ToList();

            // The filter calls are chained onto the fixed WHERE clause, so each one is joined to
            // it with AND.
            sql.Adicionar("SELECT P.Oid, P.Nome, P.RazaoSocial, P.IDENTIFICADOR CpfCnpj, P.Codigo ")
                .Adicionar("FROM PESSOA_R P (NOLOCK)")
                .Adicionar(" JOIN CLASSIFICACAO C (NOLOCK) ON C.RITEM = P.OID ")
                .Adicionar("WHERE P.OID > 7")
                .AdicionarAndCondicaoIn("C.RCATEGORIA", selectCategorias)
                .AdicionarAndCondicao("P.OID", input.Oid, "=")
                .AdicionarAndCondicao("P.CID", selectCategoriasClienteRota, "=")
                .AdicionarAndCondicao("P.NOME", input.Nome, "LIKE")
                .AdicionarAndCondicao("P.RAZAOSOCIAL", input.RazaoSocial, "LIKE")
                .AdicionarAndCondicao("P.IDENTIFICADOR", input.CpfCnpj?.FormatarCpfOuCnpj(), "=");

            // The creation-time cutoff applies only to paged queries, so rows created after the
            // first page keep later pages from shifting.
            if (paginado)
            {
                sql.AdicionarAndCondicao("P.CRIADOEM", input.DataHoraConsulta, "<=", true); //O "<=" é bem importante, não trocar para "<" senão ele vai pular os registros qaue foram atualizados no mesmo segundo need.
            }

            // Appended after every condition so that ORDER BY stays at the end of the statement in
            // both modes.
            sql.Adicionar("ORDER BY P.Nome");
        }
    }
}
