/*
 * Shared helpers for message templates: looking up events, checking placeholder masks in text, and
 * checking which branch codes a logged-in user may use. Mask checking accepts both {{name}} and
 * {name}; branch codes are compared without regard to case.
 */
using System.Text.RegularExpressions;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Filial;
using Enterprise.Utils;
using static Enterprise.Utils.Constantes.Mensageria;
using Enterprise.Web;

namespace Enterprise.UseCases.Mensageria.ModeloMensagem;

internal static class ModeloMensagemUtils {
	/// <summary>
	/// Matches either {{x}} (group mask) or {x} (group mask2); braces cannot appear inside x.
	/// </summary>
	internal static readonly Regex MascaraRegex = new Regex(
		@"\{\{(?<mask>[^{}]+)\}\}|\{(?<mask2>[^{}]+)\}",
		RegexOptions.Compiled);

	internal static Models.EventoMensageria? ObterEventoPorId(
		int? idEvento,
		EnterpriseDBContext dbContext) {
		if (idEvento == null || idEvento <= 0) {
			return null;
		}

		// SingleOrDefault returns null when no event matches and throws if more than one row has
		// the Id.
		return dbContext.EventosMensagerias.SingleOrDefault(e => e.Id == idEvento.Value);
	}

	internal static TiposEventosModeloMensagem? ObterModeloEventoPorNomeInterno(string nomeInterno) {
		// Scans the public static fields of ModelosMensagens by reflection and compares
		// nomeInterno without regard to case.
		return typeof(ModelosMensagens)
			.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
			.Where(campo => campo.FieldType == typeof(TiposEventosModeloMensagem))
			.Select(campo => (TiposEventosModeloMensagem)campo.GetValue(null)!)
			.FirstOrDefault(item => item != null &&
				string.Equals(item.nomeInterno, nomeInterno, StringComparison.OrdinalIgnoreCase));
	}

	internal static string? ObterMascaraInvalida(
		string? texto,
		List<string> mascarasPermitidas) {
		// An empty allowed list returns null, which means no mask is rejected.
		if (string.IsNullOrWhiteSpace(texto) || mascarasPermitidas == null || mascarasPermitidas.Count == 0) {
			return null;
		}

		List<string> mascarasEncontradas = MascaraRegex.Matches(texto)
			.Select(match => match.Groups["mask"].Success
				? match.Groups["mask"].Value.Trim()
				: match.Groups["mask2"].Value.Trim())
			.Where(mask => !string.IsNullOrWhiteSpace(mask))
			.Distinct()
			.ToList();

		if (mascarasEncontradas.Count == 0) {
			return null;
		}

		// Comparison is ordinal and case-sensitive. For example, "Olá {{ nome }}, {data}" with
		// allowed ["nome"] returns "data", since masks are trimmed.
		return mascarasEncontradas.FirstOrDefault(mask => !mascarasPermitidas.Contains(mask));
	}

	internal static bool CodigoFilialAutorizada(
		string codigoFilial,
		UsuarioLogado? usuario) {
		if (string.IsNullOrWhiteSpace(codigoFilial) || usuario?.FiliaisAutorizadas == null) {
			return false;
		}

		return usuario.FiliaisAutorizadas
			.Where(f => !string.IsNullOrWhiteSpace(f?.Codigo))
			.Any(f => string.Equals(f.Codigo, codigoFilial, StringComparison.OrdinalIgnoreCase));
	}

	internal static List<string> ObterCodigosFiliaisAutorizadas(UsuarioLogado? usuario) {
		if (usuario?.FiliaisAutorizadas == null) {
			return new List<string>();
		}

		// Duplicates are removed without regard to case, then sorted with the default string
		// comparer.
		return usuario.FiliaisAutorizadas
			.Where(f => !string.IsNullOrWhiteSpace(f?.Codigo))
			.Select(f => f.Codigo)
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.OrderBy(codigo => codigo)
			.ToList();
	}
}
