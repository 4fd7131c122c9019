/*
 * Validates a branch/month/year request and, if it passes, builds an unexecuted EF Core query of
 * outgoing invoices paired with their CFO rows. Executar runs the validation pipeline and then
 * composes the query in _ContinuarAposValidacoes. Any exception raised while doing so becomes a
 * failure result. The returned IQueryable runs only when the caller enumerates it, so it needs the
 * same dbContext still open, and database errors at that point are not caught here.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.AtivoFixo
{
	public class ObterQueryNotasFiscaisApuracaoCiap : IObterQueryNotasFiscaisApuracaoCiap
	{
		public ResultadoOperacao<IQueryable<OutputItem>> Executar(Input input, EnterpriseDBContext dbContext)
		{
			try
			{
				// On failure the query is never built and the error E000A carries the pipeline's
				// message.
				if (!_ExecutarValidacoes(input, out ErroSistema? erroSistema))
                {
					return ResultadoOperacao<IQueryable<OutputItem>>.Falha(erroSistema);
				}

				return ResultadoOperacao<IQueryable<OutputItem>>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
			}
			catch (Exception ex)
			{
				return ObterResultadoOperacaoParaExcecao<IQueryable<OutputItem>>.Obter(ex);
			}
		}

		private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
		{
			// The length rule checks the decimal text of Ano, so 2024 passes while 999 or 20245
			// fail.
			var resultadoValidacao = new PipelineValidacoes<Input>(input)
			.Adicionar(p => p is not null, "Dados de entrada inválidos.")
			.Adicionar(p => p.CodigosFiliais is not null && p.CodigosFiliais.Count > 0, "Informe ao menos uma filial.")
			.Adicionar(p => p.Ano > 0, "Informe o ano.")
			.Adicionar(p => p.Ano.ToString().Length == 4, "Informe o ano com 4 dígitos.")
			.Adicionar(p => p.Mes >= 1 && p.Mes <= 12, "Mês inválido.")
			.Executar();

			if (!resultadoValidacao.DadosValidos)
			{
				erroSistema = new ErroSistema
				{
					CodigoErro = "E000A",
					Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
				};
				return false;
			}

			erroSistema = null;
			return true;
		}


		private static IQueryable<OutputItem> _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
			// For each TPO, finds the smallest Nivel among its descendancy rows whose superior TPO
			// has an interference row with integration oid 37934. For example, matching ancestors
			// at levels 1 and 3 give Nivel 1.
			var queryDescendenciasTpoNivel =
				from a in dbContext.TPOs
				join b in dbContext.DescendenciasTpo on a.Oid equals b.TpoInferior
				select new { Tpo = a, DescendenciaTpo = b } into a
				join b in dbContext.TpoInterferencias on new { TpoOid = a.DescendenciaTpo.TpoSuperior, TpoIntegracaoOid = 37934 } equals new { b.TpoOid, b.TpoIntegracaoOid }
				select new { a.Tpo, a.DescendenciaTpo, TpoInterferencia = b } into p
				group p by p.Tpo.Oid into g
				select new
				{
					Oid = g.Key,
					Nivel = g.Min(q => q.DescendenciaTpo.Nivel)
				};

			// Repeats those joins but keeps only rows at that minimum level, so each TPO is judged
			// by its nearest matching ancestor's Valor. It yields HierarquiaNumero for TPOs with
			// Oid above 7 whose Valor is "S".
			var queryNumerosHierarquiaIndicadoresTpoContasBalanco =
				from a in dbContext.TPOs
				join b in dbContext.DescendenciasTpo on a.Oid equals b.TpoInferior
				select new { Tpo = a, DescendenciaTpo = b } into a
				join b in dbContext.TpoInterferencias on new { TpoOid = a.DescendenciaTpo.TpoSuperior, TpoIntegracaoOid = 37934 } equals new { b.TpoOid, b.TpoIntegracaoOid }
				select new { a.Tpo, a.DescendenciaTpo, TpoInterferencia = b } into a
				join b in queryDescendenciasTpoNivel on new { Oid = a.Tpo.Oid, Nivel = a.DescendenciaTpo.Nivel } equals new { b.Oid, b.Nivel }
				select new { a.Tpo, a.TpoInterferencia } into p
				where p.Tpo.Oid > 7
				where p.TpoInterferencia.Valor == "S"
				select new { p.Tpo.HierarquiaNumero };

			DateTime primeiroDiaMes = new DateTime(input.Ano, input.Mes, 1);
			// For Ano 2024 and Mes 2 the bounds are 2024-02-01 and 2024-02-29, both at midnight.
			DateTime ultimoDiaMes = new DateTime(input.Ano, input.Mes, DateTime.DaysInMonth(input.Ano, input.Mes));

			// Invoices are matched by TPO against HierarquiaNumero. An invoice matching several
			// such rows produces one output item per match. Only CFO rows with no substitution
			// value and a positive sum of the five ICMS bases are kept.
			return from a in dbContext.NotasFiscaisSaidas
				 join b in dbContext.NotasFiscaisSaidasCfos on a.NumeroOrdem equals b.NumeroOrdem
				 select new { NotaFiscalSaida = a, NotaFiscalSaidaCfo = b } into a
				 join b in queryNumerosHierarquiaIndicadoresTpoContasBalanco on a.NotaFiscalSaida.TPO equals b.HierarquiaNumero
				 select new { a.NotaFiscalSaida, a.NotaFiscalSaidaCfo } into p
				 where p.NotaFiscalSaida.Atualizado == true
				 where p.NotaFiscalSaida.DataCancelamento == null
				 where p.NotaFiscalSaida.IntegracaoLivrosFiscais == true
				 where p.NotaFiscalSaida.FlagEmissao == 1
				 where p.NotaFiscalSaida.DataEmissao >= primeiroDiaMes
				 where p.NotaFiscalSaida.DataEmissao <= ultimoDiaMes
				 where input.CodigosFiliais.Contains(p.NotaFiscalSaida.CodigoFilial)
				 where p.NotaFiscalSaidaCfo.ValorSubstituicaoTributaria == 0
				 where p.NotaFiscalSaidaCfo.BaseCalculoIcms1 + p.NotaFiscalSaidaCfo.BaseCalculoIcms2 + p.NotaFiscalSaidaCfo.BaseCalculoIcms3 + p.NotaFiscalSaidaCfo.BaseCalculoIcms4 + p.NotaFiscalSaidaCfo.BaseCalculoIcms5 > 0
				 select new OutputItem
				 {
					 NotaFiscalSaida = p.NotaFiscalSaida,
					 NotaFiscalSaidaCfo = p.NotaFiscalSaidaCfo,
				 };
		}

		public record Input
		{
			public List<string> CodigosFiliais { get; set; }
			public int Mes { get; set; }
			public int Ano { get; set; }
		}

		public record OutputItem
		{
			public NotaFiscalSaida NotaFiscalSaida { get; set; }
			public NotaFiscalSaidaCfo NotaFiscalSaidaCfo { get; set; }
		}
	}
}
