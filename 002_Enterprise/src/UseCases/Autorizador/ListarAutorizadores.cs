/*
 * Lists authorizer records from SenhaLiberacoes, optionally filtered by password code and name.
 * Executar validates the filter lengths first, and only valid input reaches the query. Invalid
 * input returns an E000A error that carries the validation message. Any exception raised during
 * validation or querying becomes a ResultadoOperacao through ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Autorizador;

public class ListarAutorizadores
{
	public ResultadoOperacao<ListarAutorizadorOutput> Executar(AutorizadorInput filtros, EnterpriseDBContext dbContext)
	{
		try
		{
			var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

			if (resultadoValidacao.DadosValidos)
				return _ContinuarAposValidacoes(filtros, dbContext);

			// Validation failed. The E000A text has its %mensagem placeholder filled with the
			// pipeline's message, so a CodigoSenha of "1234" reports the 3-character rule.
			return new()
			{
				Resultado = null,
				Status = StatusOperacao.ERRO,
				Erro = new ErroSistema()
				{
					CodigoErro = "E000A",
					Mensagem = new ObterMensagemErro().Executar(
						"E000A", new()
						{
							{ "%mensagem", resultadoValidacao.Mensagem }
						}
					)
				},
			};
		}
		catch (System.Exception ex)
		{
			// The catch also covers database failures from the query in _ContinuarAposValidacoes.
			return (
				ObterResultadoOperacaoParaExcecao<ListarAutorizadorOutput>.Obter(ex)
			);
		}
	}

  public ResultadoValidacao<AutorizadorInput> _ExecutarValidacoes(AutorizadorInput filtros,
    EnterpriseDBContext dbContext)
  {
    // Each predicate holds when the field is empty or within its length limit. Null fields pass,
    // so no filter is mandatory.
    return new PipelineValidacoes<AutorizadorInput>(filtros)
      .Adicionar(_ =>
          string.IsNullOrEmpty(filtros.CodigoSenha) ||
          filtros.CodigoSenha.Length <= 3,
          "CodigoSenha deve possuir no máximo 3 caracteres."
      )
      .Adicionar(_ =>
          string.IsNullOrEmpty(filtros.NomeAutorizador) ||
          filtros.NomeAutorizador.Length <= 30,
          "NomeAutorizador deve possuir no máximo 30 caracteres."
      )
      .Executar();
  }

  private ResultadoOperacao<ListarAutorizadorOutput> _ContinuarAposValidacoes(AutorizadorInput filtros, EnterpriseDBContext dbContext)
  {
    // An empty filter field matches every row, so both fields empty lists all records. The name
    // filter compares the untrimmed column, while the output and the ordering use the trimmed
    // name.
    var listaAutorizadores = dbContext.SenhaLiberacoes
      .Where(tabelaAutorizador =>
         string.IsNullOrEmpty(filtros.CodigoSenha) ||
          tabelaAutorizador.CodigoSenha == filtros.CodigoSenha
      )
      .Where(tabelaAutorizador =>
         string.IsNullOrEmpty(filtros.NomeAutorizador) ||
          tabelaAutorizador.Nome == filtros.NomeAutorizador
      )
      .Select(tabelaAutorizador => new AutorizadorOutput()
      {
        CodigoSenha = tabelaAutorizador.CodigoSenha,
        NomeAutorizador = tabelaAutorizador.Nome.Trim(),
      })
      .OrderBy(a => a.NomeAutorizador)
      .ToList();

    // Success is returned even when no row matches, with an empty list.
    return new ResultadoOperacao<ListarAutorizadorOutput>()
    {
      Resultado = new()
      {
        listaAutorizadores = listaAutorizadores
      },
      Erro = null,
      Status = StatusOperacao.SUCESSO,
    };
  }
}
