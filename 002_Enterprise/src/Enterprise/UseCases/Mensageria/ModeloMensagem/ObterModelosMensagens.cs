/*
 * Checks the optional branch-code and event filters for a message-template query and then hands
 * valid requests to _ContinuarAposValidacao. A validation failure becomes an E000A error whose
 * text comes from ObterMensagemErro with the pipeline message in %mensagem. An unexpected
 * exception is turned into a result by ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.DB;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Enterprise.Utils;
using Enterprise.Web;

namespace Enterprise.UseCases.Mensageria.ModeloMensagem;

public partial class ObterModelosMensagens {
	public ResultadoOperacao<List<ModelosMensagensOutput>> Executar(int? idEvento, string codigoFilial, UsuarioLogado usuario, EnterpriseDBContext dbContext) {
		try {
			ResultadoValidacao<string> validacoes = _ExecutarValidacoes(idEvento, codigoFilial, usuario, dbContext);

			return validacoes.DadosValidos
				? _ContinuarAposValidacao(idEvento, codigoFilial, usuario, dbContext)
				: new ResultadoOperacao<List<ModelosMensagensOutput>>() {
					Resultado = null,
					Status = StatusOperacao.ERRO,
					Erro = new ErroSistema() {
						CodigoErro = "E000A",
						Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacoes.Mensagem } })
					}
				};
		} catch (Exception excecao) {
			return ObterResultadoOperacaoParaExcecao<List<ModelosMensagensOutput>>.Obter(excecao);
		}
	}

	public ResultadoValidacao<string> _ExecutarValidacoes(int? idEvento, string codigoFilial, UsuarioLogado usuario, EnterpriseDBContext dbContext)
	{
		bool codigoFilialInformado = !string.IsNullOrWhiteSpace(codigoFilial);
		// A null idEvento compares as false, so null, 0 and negative values all mean "no event
		// filter".
		bool idEventoInformado = idEvento > 0;

		// Each rule passes when its filter is absent, so both filters are optional; a given branch
		// code must be two characters long, exist in Filiais and be authorized for the user.
		return new PipelineValidacoes<string>(null)
			.Adicionar(_ => !codigoFilialInformado || codigoFilial.Length == 2, _ => $"Código de filial [{codigoFilial}] inválido.")
			.Adicionar(_ => !codigoFilialInformado || dbContext.Filiais.AsNoTracking().Any(f => f.CodigoFilial == codigoFilial),
				_ => $"CodigoFilial [{codigoFilial}] não cadastrado.")
			.Adicionar(_ => !codigoFilialInformado || ModeloMensagemUtils.CodigoFilialAutorizada(codigoFilial, usuario),
				_ => $"CodigoFilial [{codigoFilial}] não autorizado para o usuário.")
			.Adicionar(_ => !idEventoInformado || dbContext.EventosMensagerias.AsNoTracking().Any(e => e.Id == idEvento.Value),
				_ => $"IDEvento [{idEvento}] não cadastrado.")
			.Executar();
	}
}

/// <summary>
/// One message template returned by the query; IDEvento and NomeEvento are nullable because a
/// template need not be tied to an event.
/// </summary>
public class ModelosMensagensOutput {
	public int Id { get; set; }
	public int OidUsuario { get; set; }
	public DateTime DataCriacao { get; set; }
	public DateTime DataAtualizacao { get; set; }
	public string CodigoFilial { get; set; } = null!;
	public int? IDEvento { get; set; }
	public string? NomeEvento { get; set; }
	public string Assunto { get; set; } = null!;
	public string Texto { get; set; } = null!;
	public bool Ativo { get; set; }
}
