/*
 * Lists message templates without change tracking, narrowing by event when a positive id is given
 * and by branch when a non-blank code is given. It then left-joins the messaging events to fill in
 * each event name and returns the rows ordered by branch code, then template id.
 */
using Enterprise.DB;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria.ModeloMensagem;

public partial class ObterModelosMensagens {
	/// <summary>
	/// Lista os modelos de mensagem, filtrando pelo evento e pela filial quando informados,
	/// com o nome do evento de mensageria de cada modelo.
	/// </summary>
	public ResultadoOperacao<List<ModelosMensagensOutput>> _ContinuarAposValidacao(int? idEvento, string codigoFilial, UsuarioLogado usuario, EnterpriseDBContext dbContext) {
		var modelos = dbContext.ModelosMensagens.AsNoTracking();

		// A null idEvento makes the lifted comparison false, so null, zero and negative ids all
		// mean every event.
		if (idEvento > 0) {
			modelos = modelos.Where(m => m.IdEvento == idEvento.Value);
		}

		if (!string.IsNullOrWhiteSpace(codigoFilial)) {
			modelos = modelos.Where(m => m.codigoFilial == codigoFilial);
		}

		// DefaultIfEmpty keeps templates whose IdEvento is null or has no matching event; their
		// NomeEvento comes back null.
		List<ModelosMensagensOutput> resultado =
			(from modelo in modelos
			 join evento in dbContext.EventosMensagerias.AsNoTracking() on modelo.IdEvento equals (int?)evento.Id into eventos
			 from evento in eventos.DefaultIfEmpty()
			 orderby modelo.codigoFilial, modelo.Id
			 select new ModelosMensagensOutput {
				 Id = modelo.Id,
				 OidUsuario = modelo.OidUsuario,
				 DataCriacao = modelo.DataCriacao,
				 DataAtualizacao = modelo.DataAtualizacao,
				 CodigoFilial = modelo.codigoFilial,
				 IDEvento = modelo.IdEvento,
				 NomeEvento = evento != null ? evento.Nome : null,
				 Assunto = modelo.Assunto,
				 Texto = modelo.TextoMensagem,
				 Ativo = modelo.Ativo
			 }).ToList();

		return new ResultadoOperacao<List<ModelosMensagensOutput>> {
			Status = StatusOperacao.SUCESSO,
			Resultado = resultado
		};
	}
}
