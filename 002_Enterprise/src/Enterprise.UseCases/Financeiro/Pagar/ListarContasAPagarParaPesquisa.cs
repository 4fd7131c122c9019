/*
 * Builds a paged search of payables for the current company's branches that the user is authorized
 * for. ExecutarPaginado stores the context, runs the validations and pages the query from
 * _MontarConsulta. Each optional filter adds one Where clause, and the rows are then projected
 * into output rows.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.UseCases.Seguranca;
using Enterprise.Utils;
using Enterprise.Validacoes;
using GalraRo.Core;

namespace Enterprise.UseCases.Financeiro.Pagar
{
    using Enterprise.Models;

    /// <summary>
    /// Lista as contas a pagar (número, emissão, chegada, vencimento, valor, filial e fornecedor) para a tela de pesquisa,
    /// só das filiais da empresa corrente que o usuário tem autorizadas.
    /// </summary>
    public class ListarContasAPagarParaPesquisa
    {
        /// <summary>
        /// Set by ExecutarPaginado on each call, so _MontarConsulta needs that call to run first.
        /// </summary>
        protected EnterpriseDBContext _dbContext;
        private readonly IAutorizacaoUsuarioServices _autorizacaoUsuario;

        public ListarContasAPagarParaPesquisa(IAutorizacaoUsuarioServices autorizacaoUsuarioServices)
        {
            _autorizacaoUsuario = autorizacaoUsuarioServices;
        }

        /// <summary>
        /// When no page is given, page 1 with 100 rows is used.
        /// </summary>
        public ResultadoOperacao<PagedResult<ListarContasAPagarParaPesquisaOutput>> ExecutarPaginado(ListarContasAPagarParaPesquisaInput input, EnterpriseDBContext dbContext)
        {
            _dbContext = dbContext;
            return ExecutarParaObterResultadoOperacao.Executar(
               input: input,
               executarValidacoes: _ => this._ExecutarValidacoes(input),
               funcaoOperacao: _ => this._MontarConsulta(input).GetPaged(input.NumeroPagina ?? 1, input.TamanhoPagina ?? 100)
            );
        }

        /// <summary>
        /// The null-input check comes first because the later rules read input fields. Valor may be
        /// 0, meaning no amount filter, but not negative.
        /// </summary>
        private ResultadoValidacao<bool> _ExecutarValidacoes(ListarContasAPagarParaPesquisaInput input)
        {
            return new PipelineValidacoes<bool>(true)
                .Adicionar(_ => input != null, "Input não foi informado.")
                .Adicionar(_ => this._autorizacaoUsuario.ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline(input?.FilialOid))
                .Adicionar(_ => input.Valor >= 0, "Valor é inválido.")
                .Adicionar(_ => Validadores.ValidarPeriodo(input.VencimentoInicial, input.VencimentoFinal), "Vencimento Inicial não pode ser maior que Vencimento Final.")
                .Adicionar(_ => Validadores.ValidarPeriodo(input.EmissaoInicial, input.EmissaoFinal), "Emissão Inicial não pode ser maior que Emissão Final.")
                .Adicionar(_ => Validadores.ValidarPeriodo(input.ChegadaInicial, input.ChegadaFinal), "Chegada Inicial não pode ser maior que Chegada Final.")
                .Executar();
        }

        public IQueryable<ListarContasAPagarParaPesquisaOutput> _MontarConsulta(ListarContasAPagarParaPesquisaInput input)
        {
            // Only payables whose destination branch is in this authorized list are returned.
            var filiais = _autorizacaoUsuario.ObterOidsFiliaisAutorizadasNaEmpresa(input.FilialOid);

            IQueryable<ContaAPagar> query = _dbContext.ContasAPagar
                .Where(p => p.Oid > 7 && !p.Excluido)
                .Where(p => filiais.Contains(p.DestinatarioOid));

            // The number matches as a trimmed substring of Codigo, so "12" also finds "3120".
            if (!string.IsNullOrWhiteSpace(input.Numero))
            {
                var numero = input.Numero.Trim();
                query = query.Where(p => p.Codigo.Contains(numero));
            }
            // Start bounds use the day at midnight. End bounds become less than the next midnight,
            // so a final date of day D at 15:00 still includes all of day D.
            if (input.VencimentoInicial.HasValue) { var d = input.VencimentoInicial.Value.Date; query = query.Where(p => p.Vencimento >= d); }
            if (input.VencimentoFinal.HasValue) { var d = input.VencimentoFinal.Value.Date.AddDays(1); query = query.Where(p => p.Vencimento < d); }
            if (input.EmissaoInicial.HasValue) { var d = input.EmissaoInicial.Value.Date; query = query.Where(p => p.Emissao >= d); }
            if (input.EmissaoFinal.HasValue) { var d = input.EmissaoFinal.Value.Date.AddDays(1); query = query.Where(p => p.Emissao < d); }
            if (input.ChegadaInicial.HasValue) { var d = input.ChegadaInicial.Value.Date; query = query.Where(p => p.Chegada >= d); }
            if (input.ChegadaFinal.HasValue) { var d = input.ChegadaFinal.Value.Date.AddDays(1); query = query.Where(p => p.Chegada < d); }
            // Filters only on an exact amount in currency 1. A value of 0 adds no filter.
            if (input.Valor > 0) { query = query.Where(p => p.ValorNaMoeda1 == input.Valor); }
            // Leaves out records created after the given moment, so repeated page requests with
            // the same value see the same set.
            if (input.DataHoraConsulta.HasValue) { var d = input.DataHoraConsulta.Value; query = query.Where(p => p.CriadoEm <= d); }

            // Sorts by latest due date first, with Oid breaking ties so page boundaries stay
            // stable. A missing arrival or due date shows the issue date, and a missing amount
            // shows 0.
            return query
                .OrderByDescending(p => p.Vencimento).ThenBy(p => p.Oid)
                .Select(p => new ListarContasAPagarParaPesquisaOutput
                {
                    Oid = p.Oid,
                    Numero = p.Codigo,
                    Emissao = p.Emissao,
                    Chegada = p.Chegada ?? p.Emissao,
                    Vencimento = p.Vencimento ?? p.Emissao,
                    Valor = p.ValorNaMoeda1 ?? 0,
                    Filial = p.Destinatario.Nome,
                    Fornecedor = p.Fornecedor.Nome
                });
        }
    }
}
