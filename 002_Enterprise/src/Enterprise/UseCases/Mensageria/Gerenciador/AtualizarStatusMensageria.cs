/*
 * Updates the status and delivery data of existing ControleMensageria rows in one batch, writing a
 * ControleMensageriaHistorico row for each input item. Executar first runs _ExecutarValidacoes,
 * which reads the current rows without tracking and collects every rule violation into one
 * message. It then calls _ContinuarAposValidacao, which reloads the rows as tracked entities
 * inside a transaction, applies the changes and commits. Any exception, including one rethrown
 * after a rollback, is turned into a ResultadoOperacao by the catch in Executar.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Mensageria.EventoMensageria;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria.Gerenciador;

public class AtualizarStatusMensageria {
	public ResultadoOperacao<List<AtualizarStatusMensageriaOutput>> Executar(List<AtualizarStatusMensageriaInput> dados, int oidUsuarioResponsavel, EnterpriseDBContext dbContext, ITransactionContext transactionContext) {
		try {
			ResultadoValidacao<List<AtualizarStatusMensageriaInput>> validacoes = _ExecutarValidacoes(dados, oidUsuarioResponsavel, dbContext, transactionContext);

			// The update phase runs only when no validation error was collected, so a single bad
			// item blocks the whole batch.
			return validacoes.DadosValidos
				? _ContinuarAposValidacao(dados, oidUsuarioResponsavel, dbContext, transactionContext)
				: EventoMensageriaUtils.ErroValidacao<List<AtualizarStatusMensageriaOutput>>(validacoes.Mensagem);
		} catch (Exception excecao) {
			return ObterResultadoOperacaoParaExcecao<List<AtualizarStatusMensageriaOutput>>.Obter(excecao);
		}
	}

	public ResultadoValidacao<List<AtualizarStatusMensageriaInput>> _ExecutarValidacoes(List<AtualizarStatusMensageriaInput> dados, int oidUsuarioResponsavel, EnterpriseDBContext dbContext, ITransactionContext transactionContext) {
		if (dbContext == null) {
			return new ResultadoValidacao<List<AtualizarStatusMensageriaInput>>() {
				DadosValidos = false,
				Mensagem = "Não foi possível obter o DBContext."
			};
		}

		if (transactionContext == null) {
			return new ResultadoValidacao<List<AtualizarStatusMensageriaInput>>() {
				DadosValidos = false,
				Mensagem = "Não foi possível obter o TransactionContext."
			};
		}

		if (oidUsuarioResponsavel <= 0) {
			return new ResultadoValidacao<List<AtualizarStatusMensageriaInput>>() {
				DadosValidos = false,
				Mensagem = "Não foi possível obter o OidUsuario responsável pela operação."
			};
		}

		if (dados == null || !dados.Any()) {
			return new ResultadoValidacao<List<AtualizarStatusMensageriaInput>>() {
				DadosValidos = false,
				Mensagem = "Informe pelo menos um registro para atualizar."
			};
		}

		// Null items contribute 0 so this projection does not throw; the loop below still reports
		// them by index.
		List<int> ids = dados.Select(item => item?.Id ?? 0).ToList();

		// Only Id, Status and Canal are projected, because the rules below need nothing else.
		Dictionary<int, ControleMensageriaReprocessamentoValidacao> controleMensageriaPorId = dbContext.ControleMensageria
			.AsNoTracking()
			.Where(item => ids.Contains(item.Id))
			.Select(item => new ControleMensageriaReprocessamentoValidacao {
				Id = item.Id,
				Status = item.Status,
				Canal = item.Canal
			})
			.ToDictionary(item => item.Id, item => item);

		// Errors are gathered for all items instead of returning at the first one, so the caller
		// gets every problem in one message.
		List<string> erros = new List<string>();

		for (int i = 0; i < dados.Count; i++) {
			AtualizarStatusMensageriaInput item = dados[i];

			if (item == null) {
				erros.Add($"Item [{i}] inválido.");
				continue;
			}

			if (item.Id <= 0) {
				erros.Add($"ID [{item.Id}] inválido.");
				continue;
			}

			if (!controleMensageriaPorId.TryGetValue(item.Id, out ControleMensageriaReprocessamentoValidacao controleMensageriaItem)) {
				erros.Add($"ID [{item.Id}] não cadastrado.");
				continue;
			}

			string statusAtualBanco = controleMensageriaItem.Status;
			// A blank Status means "keep the stored status"; it becomes an empty string so the
			// status-specific rules below do not fire.
			string statusNovo = string.IsNullOrWhiteSpace(item.Status)
				? string.Empty
				: MensageriaControleUtils.NormalizarStatusEntrada(item.Status);

			// This check has no continue, so an item with an unknown status can still collect
			// further errors below.
			if (!string.IsNullOrWhiteSpace(statusNovo) && !MensageriaControleUtils.StatusDetalhadosPermitidos.Contains(statusNovo)) {
				erros.Add($"Status [{item.Status}] não permitido. Deve ser utilizado um destes valores: {string.Join(", ", MensageriaControleUtils.StatusDetalhadosPermitidos)}.");
			}

			// ENVIADO and the error statuses must carry the gateway response, since it is what
			// gets stored in RetornoRequisicao and the history.
			if (statusNovo == "ENVIADO" || MensageriaControleUtils.StatusEhErro(statusNovo)) {
				if (string.IsNullOrWhiteSpace(item.RetornoRequisicao)) {
					erros.Add($"Deve ser informado o campo RetornoRequisicao para o ID [{item.Id}].");
				}
			}

			if (statusNovo == "ENVIADO" && !item.EnviadoEm.HasValue) {
				erros.Add($"Deve ser informado o campo EnviadoEm quando o status é igual a ENVIADO para o ID [{item.Id}].");
			}

			if (statusNovo == "ENTREGUE" && !item.EntregueEm.HasValue) {
				erros.Add($"Deve ser informado o campo EntregueEm quando o status é igual a ENTREGUE para o ID [{item.Id}].");
			}

			// The rule is checked against the status currently stored in the database, not against
			// other items in the same batch.
			if (statusNovo == "REPROCESSAR" && !MensageriaControleUtils.PodeReprocessar(statusAtualBanco)) {
				erros.Add($"ID [{item.Id}] não pode ser reprocessado no status atual [{statusAtualBanco}].");
			}

			// The channel is only checked when the stored status allows reprocessing, so an item
			// gets at most one of these two reprocessing errors.
			if (statusNovo == "REPROCESSAR" && MensageriaControleUtils.PodeReprocessar(statusAtualBanco) && !MensageriaControleUtils.CanalSuportado(controleMensageriaItem.Canal)) {
				erros.Add($"ID [{item.Id}] não pode ser reprocessado porque não possui canal válido para envio.");
			}

			if (statusNovo == "CANCELADO" && !MensageriaControleUtils.PodeCancelar(statusAtualBanco)) {
				erros.Add($"ID [{item.Id}] não pode ser cancelado no status atual [{statusAtualBanco}].");
			}
		}

		// Errors are joined with a space; for example, two failures give "ID [5] não cadastrado.
		// ID [7] inválido."
		return new ResultadoValidacao<List<AtualizarStatusMensageriaInput>>() {
			DadosValidos = !erros.Any(),
			Mensagem = string.Join(" ", erros)
		};
	}

	private ResultadoOperacao<List<AtualizarStatusMensageriaOutput>> _ContinuarAposValidacao(List<AtualizarStatusMensageriaInput> dados, int oidUsuarioResponsavel, EnterpriseDBContext dbContext, ITransactionContext transactionContext) {
		try {
			// The transaction starts before the reload, so the reads, the updates and the history
			// inserts all fall inside it.
			transactionContext.BeginTransaction(dbContext);

	    // One database timestamp is taken once and shared by every history row in the batch.
	    DateTime dataHora = new ObterDataHoraBD().Executar(dbContext);

			// Distinct keeps duplicate IDs from querying the same row twice; duplicates still
			// share one tracked entity, so a later item overwrites an earlier one and each adds
			// its own history row.
			List<int> ids = dados.Select(item => item.Id).Distinct().ToList();
			Dictionary<int, ControleMensageria> controleMensageriaPorId = dbContext.ControleMensageria
				.Where(item => ids.Contains(item.Id))
				.ToDictionary(item => item.Id, item => item);

			List<AtualizarStatusMensageriaOutput> resultado = new List<AtualizarStatusMensageriaOutput>();

			foreach (AtualizarStatusMensageriaInput item in dados) {
				// The indexer depends on validation having found each ID; a row missing at this
				// point throws KeyNotFoundException, which reaches the rollback below.
				ControleMensageria controleMensageria = controleMensageriaPorId[item.Id];
				bool alterarStatusEnviado = !string.IsNullOrWhiteSpace(item.Status);
				// Without a new status, the normalized stored status is still needed for the
				// history row and the REPROCESSAR handling.
				string statusNovo = alterarStatusEnviado
					? MensageriaControleUtils.NormalizarStatusEntrada(item.Status)
					: MensageriaControleUtils.NormalizarStatusBanco(controleMensageria.Status);

				if (alterarStatusEnviado) {
					controleMensageria.Status = statusNovo;
				}

				// Incrementing takes precedence. Tentativas is reset to 0 for REPROCESSAR only
				// when the item does not ask to increment.
				if (item.IncrementarTentativas) {
					controleMensageria.Tentativas += 1;
				} else if (statusNovo == "REPROCESSAR") {
					controleMensageria.Tentativas = 0;
				}

				// If no status is given but the stored status normalizes to REPROCESSAR, the dates
				// are cleared too.
				if (statusNovo == "REPROCESSAR") {
					controleMensageria.EnviadoEm = null;
					controleMensageria.EntregueEm = null;
				}

				// This runs after the REPROCESSAR clearing, so dates sent in the input override
				// the reset.
				if (item.EnviadoEm.HasValue) {
					controleMensageria.EnviadoEm = item.EnviadoEm.Value;
				}

				if (item.EntregueEm.HasValue) {
					controleMensageria.EntregueEm = item.EntregueEm.Value;
				}

				// Null means "leave unchanged", while an empty string overwrites the stored value.
				if (item.RetornoRequisicao != null) {
					controleMensageria.RetornoRequisicao = item.RetornoRequisicao;
				}

				if (item.Observacao != null) {
					controleMensageria.Observacao = FormatarTexto.TruncarTexto(item.Observacao, 500);
				}

				dbContext.ControleMensageriaHistorico.Add(new ControleMensageriaHistorico {
					IdControleMensageria = controleMensageria.Id,
					CriadoEm = dataHora,
					Status = statusNovo,
					RetornoRequisicao = item.RetornoRequisicao ?? controleMensageria.RetornoRequisicao ?? string.Empty,
					Observacao = FormatarTexto.TruncarTexto(item.Observacao, 500),
					OidUsuario = oidUsuarioResponsavel
				});

				resultado.Add(new AtualizarStatusMensageriaOutput {
					Id = controleMensageria.Id,
					Status = MensageriaControleUtils.MapearStatusParaInterface(controleMensageria.Status),
					StatusDetalhado = MensageriaControleUtils.NormalizarStatusBanco(controleMensageria.Status),
					PodeCancelar = MensageriaControleUtils.PodeCancelar(controleMensageria.Status),
					PodeReprocessar = MensageriaControleUtils.PodeReprocessar(controleMensageria.Status, controleMensageria.Canal)
				});
			}

			// The commit only happens after SaveChanges succeeds.
			dbContext.SaveChanges();
			transactionContext.Commit();

			return new ResultadoOperacao<List<AtualizarStatusMensageriaOutput>> {
				Status = StatusOperacao.SUCESSO,
				Resultado = resultado
			};
		} catch {
			// Rollback and rethrow let Executar's catch produce the error result.
			transactionContext.Rollback();
			throw;
		}
	}
}

/// <summary>
/// One requested change; every field except Id is optional, and a null value leaves the stored
/// field as it is.
/// </summary>
public class AtualizarStatusMensageriaInput {
	public int Id { get; set; }
	public string? RetornoRequisicao { get; set; }

	/// <summary>
	/// Substitui o campo Status da tabela ControleMensageria.
	/// Para ERRO, o retorno do gateway/fornecedor sera armazenado no campo RetornoRequisicao.
	/// Tambem sera gravado em ControleMensageriaHistorico.
	/// </summary>
	public string? Status { get; set; }
	public DateTime? EnviadoEm { get; set; }
	public DateTime? EntregueEm { get; set; }
	/// <summary>
	/// When true, Tentativas goes up by one even for REPROCESSAR.
	/// </summary>
	public bool IncrementarTentativas { get; set; }
	public string? Observacao { get; set; }
}

public class AtualizarStatusMensageriaOutput {
	public int Id { get; set; }
	public string Status { get; set; } = null!;
	public string StatusDetalhado { get; set; } = null!;
	public bool PodeCancelar { get; set; }
	public bool PodeReprocessar { get; set; }
}

/// <summary>
/// A read-only projection used only by validation, so the reads there do not attach full entities
/// to the context.
/// </summary>
internal class ControleMensageriaReprocessamentoValidacao {
	public int Id { get; set; }
	public string Status { get; set; } = null!;
	public string Canal { get; set; } = null!;
}
