/*
 * Looks up a seller by the password in the request and returns that seller when one exists and is
 * not inactive. Executar first runs _ExecutarValidacoes, which queries the seller once and checks
 * the rules. On failure it builds an ERRO result with code E000A carrying the validation text. On
 * success, _ContinuarAposValidacoes queries the seller again by the same password and returns it.
 * Exceptions are converted by the shared helper.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Vendedor
{
	public class ValidarVendendor
	{
		public ResultadoOperacao<ValidarVendendorOutput> Executar(ValidarVendendorInput filtros, EnterpriseDBContext dbContext)
		{
			try
			{
				var validacoes = _ExecutarValidacoes(filtros, dbContext);
				ResultadoOperacao<ValidarVendendorOutput> responseOperacao;

				if (validacoes.DadosValidos)
				{
					//Se a validação de dados foi um sucesso, continuar o método normalmente
					responseOperacao = _ContinuarAposValidacoes(filtros, dbContext);
				}
				else
				{
					//Se não, retornar o resultado de erro da validação
					responseOperacao = new ResultadoOperacao<ValidarVendendorOutput>();
					responseOperacao.Resultado = null;
					responseOperacao.Status = StatusOperacao.ERRO;
					// The validation message replaces the %mensagem placeholder in the E000A
					// message template.
					responseOperacao.Erro = new ErroSistema()
					{
						CodigoErro = "E000A",
						Mensagem = new ObterMensagemErro().Executar(
							"E000A",
							new Dictionary<string,string>()
							{
								{"%mensagem", validacoes.Mensagem}
							}
						)
					};
				}

				return responseOperacao;
			}
			catch (Exception ex)
			{
				return ObterResultadoOperacaoParaExcecao<ValidarVendendorOutput>.Obter(ex);
			}
		}

		public ResultadoValidacao<ValidarVendendorInput> _ExecutarValidacoes(ValidarVendendorInput filtros, EnterpriseDBContext dbContext)
		{
			// The query runs only for a non-empty password. SingleOrDefault throws when two
			// sellers share that password, and the exception lands in the catch of Executar.
			var vendedor = !string.IsNullOrEmpty(filtros.SenhaVendedor) ? dbContext.Vendedores.Where(x => x.Senha == filtros.SenhaVendedor).SingleOrDefault() : null;
			dbContext.DisposeEntity(vendedor);

			var pipelineValidator = new PipelineValidacoes<ValidarVendendorInput>(filtros)
				.Adicionar(_ => !string.IsNullOrWhiteSpace(filtros.SenhaVendedor), "É necessário informar a senha do vendedor para validação.")
				.Adicionar(_ => vendedor != null, "Vendedor não encontrado para a senha informada.")
				.Adicionar(_ => vendedor.Inativo.GetValueOrDefault() != true, "O vendedor da senha informada, encontra-se INATIVO.");

			return pipelineValidator.Executar();
		}

		public ResultadoOperacao<ValidarVendendorOutput> _ContinuarAposValidacoes(ValidarVendendorInput filtros, EnterpriseDBContext dbContext)
		{
			var responseOperacao = new ResultadoOperacao<ValidarVendendorOutput>();
			responseOperacao.Resultado = new ValidarVendendorOutput
			{
				Vendedor = dbContext.Vendedores.Where(x => x.Senha == filtros.SenhaVendedor).SingleOrDefault()
			};
			responseOperacao.Erro = null;
			responseOperacao.Status = StatusOperacao.SUCESSO;
			return responseOperacao;
		}
	}
	public record ValidarVendendorInput
	{
		public string SenhaVendedor { get; set; }

		public int? UsuarioOid { get; set; }
	}

	public record ValidarVendendorOutput
	{
		public Models.Vendedor Vendedor { get; set; }
	}
}
