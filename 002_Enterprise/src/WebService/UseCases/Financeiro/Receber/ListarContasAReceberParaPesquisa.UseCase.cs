/*
 * Builds a search query over receivable accounts and runs it either as a full list or as one page.
 * Both entry points store the database context in a field before calling the shared pipeline. The
 * pipeline runs the validations first and only then calls _MontarConsulta, which reads that field.
 * Only accounts whose issuing branch is among the user's authorized branches in the current
 * company are kept.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.UseCases.Seguranca;
using Enterprise.Utils;
using Enterprise.Validacoes;
using GalraRo.Core;

namespace Enterprise.UseCases.Financeiro.Receber;

using Enterprise.Models;

/// <summary>
/// Lista as contas a receber (número, emissão, vencimento, valor, filial e cliente) para a tela de pesquisa,
/// só das filiais da empresa corrente que o usuário tem autorizadas.
/// </summary>
public class ListarContasAReceberParaPesquisa {
    protected EnterpriseDBContext _dbContext;
    private readonly IAutorizacaoUsuarioServices _autorizacaoUsuario;

    public ListarContasAReceberParaPesquisa(IAutorizacaoUsuarioServices autorizacaoUsuarioServices) {
        _autorizacaoUsuario = autorizacaoUsuarioServices;
    }

    public ResultadoOperacao<List<ListarContasAReceberParaPesquisaOutput>> Executar(ListarContasAReceberParaPesquisaInput input, EnterpriseDBContext dbContext) {
        _dbContext = dbContext;
        return ExecutarParaObterResultadoOperacao.Executar(
           input: input,
           executarValidacoes: _ => this._ExecutarValidacoes(input),
           funcaoOperacao: _ => this._MontarConsulta(input).ToList()
        );
    }

    public ResultadoOperacao<PagedResult<ListarContasAReceberParaPesquisaOutput>> ExecutarPaginado(ListarContasAReceberParaPesquisaInput input, EnterpriseDBContext dbContext) {
        _dbContext = dbContext;
        return ExecutarParaObterResultadoOperacao.Executar(
           input: input,
           executarValidacoes: _ => this._ExecutarValidacoes(input),
           funcaoOperacao: _ => this._MontarConsulta(input).GetPaged(input.NumeroPagina ?? 1, input.TamanhoPagina ?? 100)
        );
    }

    /// <summary>
    /// Besides checking that input is present and that the branch is accessible, the pipeline
    /// rejects a negative Valor and any due or issue period whose start is after its end.
    /// </summary>
    private ResultadoValidacao<bool> _ExecutarValidacoes(ListarContasAReceberParaPesquisaInput input) {
        return new PipelineValidacoes<bool>(true)
            .Adicionar(_ => input != null, "Input não foi informado.")
            .Adicionar(_ => this._autorizacaoUsuario.ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline(input?.FilialOid))
            .Adicionar(_ => input.Valor >= 0, "Valor é inválido.")
            .Adicionar(_ => Validadores.ValidarPeriodo(input.VencimentoInicial, input.VencimentoFinal), "Vencimento Inicial não pode ser maior que Vencimento Final.")
            .Adicionar(_ => Validadores.ValidarPeriodo(input.EmissaoInicial, input.EmissaoFinal), "Emissão Inicial não pode ser maior que Emissão Final.")
            .Executar();
    }

    public IQueryable<ListarContasAReceberParaPesquisaOutput> _MontarConsulta(ListarContasAReceberParaPesquisaInput input) {
        // The authorization service supplies the branch list for the current company and the
        // requested FilialOid; an account stays only if its EmitenteOid is in that list.
        var filiais = _autorizacaoUsuario.ObterOidsFiliaisAutorizadasNaEmpresa(input.FilialOid);

        IQueryable<ContaAReceber> query = _dbContext.ContasAReceber
            .Where(p => p.Oid > 7 && !p.Excluido)
            .Where(p => filiais.Contains(p.EmitenteOid));

        if (!string.IsNullOrWhiteSpace(input.Numero)) {
            var numero = input.Numero.Trim();
            // Numero is a substring match after trimming, so "12" finds "0120".
            query = query.Where(p => p.Codigo.Contains(numero));
        }
        if (input.VencimentoInicial.HasValue) { var d = input.VencimentoInicial.Value.Date; query = query.Where(p => p.Vencimento >= d); }
        // Final dates are inclusive by day. The day after the final date, at midnight, is used as
        // an exclusive bound, so a final date of day D at any hour keeps everything up to the end
        // of D.
        if (input.VencimentoFinal.HasValue) { var d = input.VencimentoFinal.Value.Date.AddDays(1); query = query.Where(p => p.Vencimento < d); }
        if (input.EmissaoInicial.HasValue) { var d = input.EmissaoInicial.Value.Date; query = query.Where(p => p.Emissao >= d); }
        if (input.EmissaoFinal.HasValue) { var d = input.EmissaoFinal.Value.Date.AddDays(1); query = query.Where(p => p.Emissao < d); }
        // A Valor of 0 means no value filter; any positive Valor must equal ValorNaMoeda1 exactly.
        if (input.Valor > 0) { query = query.Where(p => p.ValorNaMoeda1 == input.Valor); }
        // Keeps only accounts created at or before that moment, so accounts created later do not
        // shift pages between calls that use the same value.
        if (input.DataHoraConsulta.HasValue) { var d = input.DataHoraConsulta.Value; query = query.Where(p => p.CriadoEm <= d); }

        // Latest due dates come first, with Oid breaking ties. A null due date is shown as the
        // issue date, and a null value as 0.
        return query
            .OrderByDescending(p => p.Vencimento).ThenBy(p => p.Oid)
            .Select(p => new ListarContasAReceberParaPesquisaOutput {
                Oid = p.Oid,
                Numero = p.Codigo,
                Emissao = p.Emissao,
                Vencimento = p.Vencimento ?? p.Emissao,
                Valor = p.ValorNaMoeda1 ?? 0,
                Filial = p.Emitente.Nome,
                Cliente = p.Cliente.Nome
            });
    }
}
