/*
 * Resends an existing PIX a Prazo charge by WhatsApp. The message is rebuilt from the
 * copy-and-paste code, due date and amount stored in the newest parseable success entry of the
 * charge history, so the PIX API is not asked again. Executar validates the integration id and
 * then loads the charge, the order forecast, the sales order and the branch. It reads the branch
 * message parameter and the client name, then hands everything to EnviarWhatsappPixAPrazo. Only
 * after a successful send does it record the resend, first as a charge history row in its own
 * transaction and then as an order history entry. Exceptions escaping the main path become an
 * error result.
 */
using System.Text.Json;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.HistoricoPedido;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.PixAPrazo.Contratos.Api;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria.PixAPrazo;
using Enterprise.Models;

/// <summary>
/// Caso de uso que reenvia por WhatsApp a cobrança PIX a Prazo de um pedido
/// utilizando o PIX copia e cola, o vencimento e o valor gravados no histórico
/// da integração quando a cobrança foi gerada.
/// </summary>
public class ReenviarWhatsappPixAPrazo
{
	/// <summary>Situação de cobrança com Pix gerado com sucesso.</summary>
	private const string PIX_GERADO_SUCESSO = "PIX_GERADO_SUCESSO";

	/// <summary>
	/// Shared by every method here, including _DesserializarRetorno, which logs parse failures
	/// instead of throwing.
	/// </summary>
	private readonly Log log = new("ReenviarWhatsappPixAPrazo");

	/// <summary>
	/// Executa o reenvio da cobrança PIX a Prazo por WhatsApp.
	/// </summary>
	/// <param name="idIntegracao">Identificador da integração da cobrança.</param>
	/// <param name="usuario">Usuário responsável pelo reenvio.</param>
	/// <param name="dbContext">Contexto compartilhado de banco de dados.</param>
	/// <param name="transactionContext">Contexto transacional.</param>
	public ResultadoOperacao<ReenviarWhatsappPixAPrazoOutput> Executar(string idIntegracao, UsuarioLogado usuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
	{
		try
		{
			// Every validation failure is returned with code E000A. When validation passes, the
			// charge existed and had status PIX_GERADO_SUCESSO, so the second lookup below is
			// expected to find it.
			ResultadoValidacao<string> validacao = _ExecutarValidacoes(idIntegracao, dbContext);
			if (!validacao.DadosValidos)
				return Falha("E000A", validacao.Mensagem);

			CobrancaPixAPrazo cobranca = _ObterCobranca(idIntegracao, dbContext);

			// Dados atuais do pedido e da filial.
			PrevisaoPedido pedido = dbContext.PrevisoesPedidos.AsNoTracking().FirstOrDefault(p => p.NumeroPedido == cobranca.NumeroPedido);
			// The order must exist in both sets: PrevisoesPedidos supplies the branch code and
			// Pedidos supplies the client oid. If either is missing, the method stops with E000A
			// before anything is sent.
			Models.Pedido oPedidoVenda = dbContext.Pedidos.AsNoTracking().FirstOrDefault(p => p.NumeroPedido == cobranca.NumeroPedido);
			if (pedido == null)
				return Falha("E000A", $"Pedido [{cobranca.NumeroPedido}] da cobranca nao encontrado.");

			if (oPedidoVenda == null)
				return Falha("E000A", $"Pedido [{cobranca.NumeroPedido}] da cobranca nao encontrado em PEDICLICAD.");

			// The branch may be absent. NomeEmpresa is then null instead of failing the resend.
			Filial filial = dbContext.Filiais.AsNoTracking().FirstOrDefault(f => f.CodigoFilial == pedido.CodigoFilial);

			// When no success history entry can be deserialized, this is null and the empty
			// copy-and-paste check below refuses the resend.
			PixApiCobrancaComVencimentoResponse retornoIntegracao = _ObterRetornoIntegracao(cobranca, dbContext);
			string pixCopiaECola = retornoIntegracao?.PixCopiaECola?.Trim();
			if (string.IsNullOrWhiteSpace(pixCopiaECola))
				return Falha("E000A", "Nao foi possivel obter o Pix copia e cola da cobranca. Sem ele nao e possivel remontar o arquivo de pagamento.");

			string textoMensagem = _ObterTextoMensagem(pedido.CodigoFilial, dbContext);
			string nomeCliente = _ObterNomeCliente(oPedidoVenda.ClienteOid, dbContext);
			// The due date stays null when the stored response has no calendar data. The order
			// history text later shows it as "-".
			DateTime? dataVencimento = PixPrazoMascaras.ConverterDataVencimento(retornoIntegracao?.Calendario?.DataDeVencimento);
			// A missing or unparseable amount is sent as 0 rather than failing.
			decimal valor = _ObterValor(retornoIntegracao);

			// The storage check runs before the send and is reported to the caller as
			// ArquivoRegerado. Any error while building the path counts as "not found", so the
			// flag is then true.
			bool arquivoRegerado = !_ArquivoExisteNoStorage(cobranca.NumeroPedido, dataVencimento, nomeCliente);

			EnviarWhatsappPixAPrazoInput whatsappInput = new()
			{
				NumeroPedido = cobranca.NumeroPedido,
				OidItemCliente = oPedidoVenda.ClienteOid,
				NomeCliente = nomeCliente,
				DataVencimento = dataVencimento,
				Valor = valor,
				NomeEmpresa = filial?.Nome,
				PixCopiaECola = pixCopiaECola,
				TextoMensagem = textoMensagem,
				CodigoFilial = pedido.CodigoFilial
			};

			// The send's own error code and message are passed through, with E000C and a generic
			// message as defaults. Nothing is recorded when the send fails.
			ResultadoOperacao<EnviarWhatsappPixAPrazoOutput> envio = _EnviarWhatsapp(whatsappInput, dbContext);
			if (envio.Status != StatusOperacao.SUCESSO)
			{
				log.Error($"Falha no reenvio por WhatsApp da cobranca [{idIntegracao}]: {envio.Erro?.Mensagem}");
				return Falha(envio.Erro?.CodigoErro ?? "E000C", envio.Erro?.Mensagem ?? "Erro ao reenviar a mensagem por WhatsApp.");
			}

			// Errors inside the charge history step are caught and logged, and an ERRO status from
			// the order history step is only logged. In both cases the caller still gets SUCESSO.
			_RegistrarReenvio(cobranca, whatsappInput, envio.Resultado, usuario, dbContext, transactionContext);

			return new ResultadoOperacao<ReenviarWhatsappPixAPrazoOutput>
			{
				Status = StatusOperacao.SUCESSO,
				Resultado = new ReenviarWhatsappPixAPrazoOutput
				{
					IDIntegracao = idIntegracao,
					NumeroPedido = cobranca.NumeroPedido,
					Telefone = envio.Resultado.Telefone,
					NomeArquivoHtml = envio.Resultado.NomeArquivoHtml,
					ArquivoRegerado = arquivoRegerado
				},
				Erro = null
			};
		}
		catch (Exception ex)
		{
			return ObterResultadoOperacaoParaExcecao<ReenviarWhatsappPixAPrazoOutput>.Obter(ex);
		}
	}

	#region Validacoes

	/// <summary>
	/// The database lookup is skipped for a blank id. The third rule passes when cobranca is null,
	/// so a missing charge is reported only as "not found" and not also as having the wrong status.
	/// </summary>
	public ResultadoValidacao<string> _ExecutarValidacoes(string idIntegracao, EnterpriseDBContext dbContext)
	{
		CobrancaPixAPrazo cobranca = string.IsNullOrWhiteSpace(idIntegracao) ? null : _ObterCobranca(idIntegracao, dbContext);

		return new PipelineValidacoes<string>(idIntegracao)
			.Adicionar(
				_ => !string.IsNullOrWhiteSpace(idIntegracao),
				_ => "O 'IDIntegracao' e obrigatorio."
			).Adicionar(
				_ => cobranca != null,
				_ => $"Cobranca Pix a Prazo [{idIntegracao}] nao encontrada."
			).Adicionar(
				_ => cobranca == null || cobranca.Status == PIX_GERADO_SUCESSO,
				_ => $"Reenvio permitido apenas para cobranca com situacao {PIX_GERADO_SUCESSO}. Situacao atual: [{cobranca?.Status}]."
			)
			.Executar();
	}

	#endregion

	#region Fontes de dados do conteúdo

	/// <summary>
	/// Read-only lookup of the first charge whose IDIntegracao matches exactly; returns null when
	/// none does.
	/// </summary>
	private CobrancaPixAPrazo _ObterCobranca(string idIntegracao, EnterpriseDBContext dbContext)
	{
		return dbContext.CobrancasPixAPrazo.AsNoTracking().FirstOrDefault(c => c.IDIntegracao == idIntegracao);
	}

	/// <summary>
	/// Retorno mais recente registrado com status <see cref="PIX_GERADO_SUCESSO"/>
	/// que possa ser interpretado.
	/// </summary>
	public PixApiCobrancaComVencimentoResponse _ObterRetornoIntegracao(CobrancaPixAPrazo cobranca, EnterpriseDBContext dbContext)
	{
		// All success responses are loaded newest first, and the first one that deserializes wins.
		// Earlier resends write rows with the same status but RetornoRequisicao "Sucesso". Those
		// rows fail the "{" check and are skipped, so the original API response is still found.
		List<string> retornos = dbContext.Set<CobrancaPixAPrazoHistorico>()
			.AsNoTracking()
			.Where(h => h.IDIntegracaoCobrancaPIXAPrazo == cobranca.IDIntegracao && h.Status == PIX_GERADO_SUCESSO)
			.OrderByDescending(h => h.CriadoEm)
			.Select(h => h.RetornoRequisicao)
			.ToList();

		foreach (string retorno in retornos)
		{
			PixApiCobrancaComVencimentoResponse parseado = _DesserializarRetorno(retorno);
			if (parseado != null)
				return parseado;
		}

		return null;
	}

	/// <summary>
	/// Interpreta o retorno JSON gravado no histórico; retorna null quando não for um objeto JSON válido.
	/// </summary>
	public PixApiCobrancaComVencimentoResponse _DesserializarRetorno(string json)
	{
		// This pre-check returns null silently for plain text such as "Sucesso". Only text that
		// starts like a JSON object and still fails to deserialize is logged.
		if (string.IsNullOrWhiteSpace(json) || !json.TrimStart().StartsWith("{"))
			return null;

		try
		{
			return JsonSerializer.Deserialize<PixApiCobrancaComVencimentoResponse>(json);
		}
		catch (Exception ex)
		{
			log.Error($"Nao foi possivel interpretar o retorno da integracao Pix: {ex.Message}");
			return null;
		}
	}

	/// <summary>
	/// Valor.Original is parsed with the invariant culture, so "150.75" gives 150.75. Null, blank
	/// or unparseable text gives 0.
	/// </summary>
	public decimal _ObterValor(PixApiCobrancaComVencimentoResponse retorno)
	{
		string valor = retorno?.Valor?.Original;
		if (string.IsNullOrWhiteSpace(valor))
			return 0m;

		return decimal.TryParse(valor, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal valorDecimal)
			? valorDecimal
			: 0m;
	}

	/// <summary>
	/// The file name depends on order number, due date and client name, so a change in the client
	/// name or date gives a different name and the file counts as missing.
	/// </summary>
	private bool _ArquivoExisteNoStorage(int numeroPedido, DateTime? dataVencimento, string nomeCliente)
	{
		try
		{
			string nomeArquivo = PixPrazoHtmlBuilder.MontarNomeArquivo(numeroPedido, dataVencimento, nomeCliente);
			string pasta = PixPrazoHtmlBuilder.ObterPastaArmazenamento();
			return File.Exists(Path.Combine(pasta, nomeArquivo));
		}
		catch
		{
			return false;
		}
	}

	#endregion

	#region Wrappers para teste unitario (virtual)

	/// <summary>
	/// Protected virtual so a test subclass can replace the real send.
	/// </summary>
	protected virtual ResultadoOperacao<EnviarWhatsappPixAPrazoOutput> _EnviarWhatsapp(EnviarWhatsappPixAPrazoInput input, EnterpriseDBContext dbContext)
	{
		return new EnviarWhatsappPixAPrazo().Executar(input, dbContext);
	}

	/// <summary>
	/// Reads the branch-level EMAIL_PIX_PRAZO_PADRAO_MENSAGEM parameter. When no result comes back,
	/// the message text is an empty string.
	/// </summary>
	private string _ObterTextoMensagem(string codigoFilial, EnterpriseDBContext dbContext)
	{
		ObterParametroInput paramInput = new()
		{
			NomeInterno = "EMAIL_PIX_PRAZO_PADRAO_MENSAGEM",
			OidItem = 0,
			CodigoFilial = codigoFilial
		};
		return new ObterParametros().Executar(paramInput, dbContext, true).Resultado?.Valor ?? string.Empty;
	}

	/// <summary>
	/// Returns RazaoSocial of the client, or an empty string when no person row matches the oid.
	/// </summary>
	private string _ObterNomeCliente(int oidCliente, EnterpriseDBContext dbContext)
	{
		return dbContext.Pessoas.AsNoTracking()
			.Where(p => p.Oid == oidCliente)
			.Select(p => p.RazaoSocial)
			.FirstOrDefault() ?? string.Empty;
	}

	#endregion

	#region Historico

	/// <summary>
	/// The charge history is written first, in its own transaction. The order history follows even
	/// if that write failed, because the charge step never throws.
	/// </summary>
	private void _RegistrarReenvio(CobrancaPixAPrazo cobranca, EnviarWhatsappPixAPrazoInput input, EnviarWhatsappPixAPrazoOutput saida, UsuarioLogado usuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
	{
		// 1) Histórico da cobrança
		_RegistrarHistoricoCobrancaReenvio(cobranca, saida, usuario, dbContext, transactionContext);

		// 2) Histórico do pedido
		string valorFormatado = input.Valor.ToString("N2", new System.Globalization.CultureInfo("pt-BR"));
		string vencimento = input.DataVencimento?.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) ?? "-";

		GerarHistoricoPedido gerarHistorico = new();
		GerarHistoricoPedidoInput historicoInput = new()
		{
			NumeroPedido = cobranca.NumeroPedido,
			Historico = $"Reenviado via WhatsApp cobrança PIX a Prazo. Vencimento: {vencimento}," +
						$" Valor: R$ {valorFormatado}, Número: [{saida.Telefone}]" +
						$" - Versão: {ObterVersao._()} - Sistema do usuário.",
			OidUsuario = usuario?.OidUsuario ?? cobranca.OidUsuario,
			DbContext = dbContext
		};
		ResultadoOperacao<Models.HistoricoPedido> resultadoHistorico = gerarHistorico.Executar(historicoInput);
		if (resultadoHistorico.Status == StatusOperacao.ERRO)
			log.Error($"Reenvio efetuado, porem houve erro ao gravar o historico do pedido [{cobranca.NumeroPedido}]: {resultadoHistorico.Erro?.Mensagem}");
	}

	/// <summary>
	/// The transaction wraps only this insert. On failure it is rolled back and the entity is
	/// detached, so a later SaveChanges on the shared dbContext does not try to insert it again.
	/// The error is logged, not rethrown.
	/// </summary>
	private void _RegistrarHistoricoCobrancaReenvio(CobrancaPixAPrazo cobranca, EnviarWhatsappPixAPrazoOutput saida, UsuarioLogado usuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
	{
		CobrancaPixAPrazoHistorico historicoCobranca = null;
		try
		{
			transactionContext.BeginTransaction(dbContext);

			// Hora atual do banco.
			DateTime dataAtual = new ObterDataHoraBD().Executar(dbContext);

			historicoCobranca = new CobrancaPixAPrazoHistorico
			{
				IDIntegracaoCobrancaPIXAPrazo = cobranca.IDIntegracao,
				CriadoEm = dataAtual,
				OidUsuario = usuario?.OidUsuario ?? cobranca.OidUsuario,
				// Reenvio: mantém o status atual da cobrança.
				Status = cobranca.Status,
				Observacao = $"Reenvio da cobranca Pix a Prazo por WhatsApp para [{saida.Telefone}].",
				RetornoRequisicao = "Sucesso",
				PayloadWebhook = string.Empty
			};

			dbContext.Set<CobrancaPixAPrazoHistorico>().Add(historicoCobranca);
			dbContext.SaveChanges();

			transactionContext.Commit();
		}
		catch (Exception ex)
		{
			transactionContext.Rollback();
			if (historicoCobranca != null)
				dbContext.Entry(historicoCobranca).State = EntityState.Detached;

			ResultadoOperacao<CobrancaPixAPrazoHistorico> resultado = ObterResultadoOperacaoParaExcecao<CobrancaPixAPrazoHistorico>.Obter(ex);
			log.Error($"Reenvio efetuado, porem houve erro ao gravar o historico da cobranca [{cobranca.IDIntegracao}]: {resultado.Erro?.Mensagem}");
		}
	}

	#endregion

	#region Utilitarios

	/// <summary>
	/// Builds the error result for every early exit, always with a null Resultado.
	/// </summary>
	private static ResultadoOperacao<ReenviarWhatsappPixAPrazoOutput> Falha(string codigo, string mensagem)
	{
		return new ResultadoOperacao<ReenviarWhatsappPixAPrazoOutput>
		{
			Status = StatusOperacao.ERRO,
			Resultado = null,
			Erro = new ErroSistema { CodigoErro = codigo, Mensagem = mensagem }
		};
	}

	#endregion
}
