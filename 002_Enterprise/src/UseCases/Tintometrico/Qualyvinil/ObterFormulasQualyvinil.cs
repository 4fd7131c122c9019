/*
 * Fetches Qualyvinil formulas through a caller-supplied IFormulasQualyvinil after checking the
 * connection input. Executar validates first, then either delegates to the fetcher or builds an
 * E000A error result carrying the validation message. Exceptions raised inside Executar become
 * error results instead of escaping. The class keeps no state, so the fetcher is passed on every
 * call.
 */
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Tintometrico.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;



namespace Enterprise.UseCases.Tintometrico.Qualyvinil;
public class ObterFormulasQualyvinil
{
    public ResultadoOperacao<ListaFormulaOutput> Executar(DadosConexaoPostgreInput dados,
                                                          IFormulasQualyvinil<DadosConexaoPostgreInput, ListaFormulaOutput> formula)
    {
        try
        {
            var validacoes = _ExecutarValidacoes(dados);
            // Validation runs before the fetcher, so input that fails a check never reaches it; on
            // failure Resultado is null and Status is ERRO.
            var resultadoOperacao = validacoes.DadosValidos
                                    ? _ContinuarAposValidacoes(dados, formula)
                                    : new ResultadoOperacao<ListaFormulaOutput>
                                    { Resultado = null, Status = StatusOperacao.ERRO,
                                      Erro = new(){CodigoErro = "E000A", Mensagem = new Erros.ObterMensagemErro().Executar("E000A",
                                                  new Dictionary<string,string>{ {"%mensagem", validacoes.Mensagem} })}};
            return resultadoOperacao;
        }
        catch (Exception ex)
        {
            // Turns exceptions from validation, message lookup or the fetcher into an error result
            // of the same type.
            return ObterResultadoOperacaoParaExcecao<ListaFormulaOutput>.Obter(ex);
        }
    }

    public ResultadoValidacao<string> _ExecutarValidacoes(DadosConexaoPostgreInput dados)
    {
        var pipeline = new PipelineValidacoes<string>(null);
        // Each check reads Length, so an empty string fails with its message, while a null string
        // throws when the check runs.
        pipeline.Adicionar(_ => dados.Servidor.Length > 0, "Host para conexão deve ser informado");
        pipeline.Adicionar(_ => dados.Porta.Length > 0, "Porta para conexão deve ser informada");
        pipeline.Adicionar(_ => dados.NomeBancoDados.Length > 0, "Nome do banco de dados para conexão deve ser informado");
        pipeline.Adicionar(_ => dados.NomeUsuario.Length > 0, "Usuário para conexão deve ser informado");
        pipeline.Adicionar(_ => dados.SenhaUsuario.Length > 0, "Senha do usuário para conexão deve ser informada");
        pipeline.Adicionar(_ => dados.ListaProdutosFinais.Length > 0, "Produtos finais devem ser informados");
        // Passes only when SistemaTintometrico is above 7, so 0 (the int default) or 7 fails.
        pipeline.Adicionar(_ => dados.SistemaTintometrico > 7, "Oid Sistema Tintométrico deve ser informado.");

        return pipeline.Executar();
    }

    public ResultadoOperacao<ListaFormulaOutput> _ContinuarAposValidacoes(DadosConexaoPostgreInput dados,
                                                                          IFormulasQualyvinil<DadosConexaoPostgreInput, ListaFormulaOutput> formula)
    {
        // The fetcher's result is returned unchanged; only exceptions it throws are handled, by
        // the catch in Executar.
        var resultado = formula.ObterFormulas(dados); 
        return resultado;
    }
}
