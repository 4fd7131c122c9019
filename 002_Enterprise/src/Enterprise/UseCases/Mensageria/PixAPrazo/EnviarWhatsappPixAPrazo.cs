/*
 * Sends a deferred-payment Pix charge to a customer over WhatsApp. It checks the copy-and-paste
 * code, reads the customer's phone from the database, confirms the messaging API is up and picks a
 * session. It then renders the Pix data as an HTML page, saves it and sends a text message
 * followed by the HTML file. Each of the two sends gets at most one retry, and only when its error
 * text points to a disconnected session that could be started. The protected virtual wrappers
 * around token lookup, connection check, availability, sending and session start let subclasses
 * replace those external calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.UseCases.Contratos;
using Enterprise.UseCases.MuWhatsapp;
using Enterprise.UseCases.MuWhatsapp.Contratos;
using Enterprise.UseCases.MuWhatsapp.EndPoints;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria.PixAPrazo
{
	public class EnviarWhatsappPixAPrazo
	{
		public ResultadoOperacao<EnviarWhatsappPixAPrazoOutput> Executar(
			EnviarWhatsappPixAPrazoInput dados,
			EnterpriseDBContext dbContext)
		{
			try
			{
				// The null-conditional makes a null input fail here with E000A, because
				// IsNullOrWhiteSpace(null) is true, so every later use of dados can assume it is
				// not null.
				if (string.IsNullOrWhiteSpace(dados?.PixCopiaECola))
				{
					return Falha("E000A", "Pix copia e cola nao informado para envio por WhatsApp.");
				}

				// Returns a WhatsApp number when one is registered and otherwise a mobile number,
				// so a null result means neither category has a non-blank value.
				string telefone = ObterTelefoneCliente(dados.OidItemCliente, dbContext);
				if (string.IsNullOrWhiteSpace(telefone))
				{
					return Falha("E000A", $"Cliente [{dados.NomeCliente}] nao possui telefone celular nem WhatsApp cadastrado.");
				}

				if (!Validadores.ValidarTelefoneWhatsappParaEnvio(telefone))
				{
					return Falha("E000A", $"Telefone [{telefone}] do cliente e invalido para envio por WhatsApp.");
				}

				// Availability is checked before the session is chosen, because ObterSessao may
				// already call the connection check against the API.
				ResultadoOperacao<bool> disponibilidade = _ValidarDisponibilidadeMuWhatsapp();
				if (disponibilidade.Status != StatusOperacao.SUCESSO)
				{
					return Falha("E000C", disponibilidade.Erro?.Mensagem ?? "API MuWhatsapp nao esta disponivel.");
				}

				// ObterSessao can fall back to the default session without checking its token, so
				// the token is checked again here before any send.
				string sessao = ObterSessao(dados.CodigoFilial);
				if (!_TokenExiste(sessao))
				{
					return Falha("E000C", $"Sessao [{sessao}] do WhatsApp nao esta configurada na API Enterprise.");
				}

				PixPrazoHtmlDados dadosHtml = new PixPrazoHtmlDados
				{
					NomeCliente = dados.NomeCliente,
					NumeroPedido = dados.NumeroPedido,
					DataVencimento = dados.DataVencimento,
					Valor = dados.Valor,
					NomeBeneficiario = dados.NomeEmpresa,
					PixCopiaECola = dados.PixCopiaECola,
				};

				string htmlPix = PixPrazoHtmlBuilder.MontarHtml(dadosHtml);
				string nomeArquivo = PixPrazoHtmlBuilder.MontarNomeArquivo(dados.NumeroPedido, dados.DataVencimento, dados.NomeCliente);
				// The file is written before any send, so the saved page and its path stay even
				// when delivery fails later.
				string caminhoArquivoHtml = PixPrazoHtmlBuilder.Salvar(htmlPix, nomeArquivo);
				// The attachment is encoded from the in-memory HTML string as UTF-8, not read back
				// from the saved file.
				string arquivoBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(htmlPix));

				string mensagem = SubstituirMascaras(dados.TextoMensagem, dados);
				EnviarMensagemWhatsappInput dadosEnvio = new EnviarMensagemWhatsappInput
				{
					Telefone = telefone,
					Mensagem = mensagem,
					Anexos = new List<AnexoWhatsappInput>()
					{
						new AnexoWhatsappInput
						{
							NomeArquivo = nomeArquivo,
							Anexo = arquivoBase64
						}
					}
				};

				// Built before sending so that send failures can still return the phone, file name
				// and saved path through Falha.
				EnviarWhatsappPixAPrazoOutput resultado = new EnviarWhatsappPixAPrazoOutput
				{
					Telefone = telefone,
					CaminhoArquivoHtml = caminhoArquivoHtml,
					NomeArquivoHtml = nomeArquivo,
				};

				// The text goes first, and a text failure returns before the file is sent, so the
				// customer never gets the file without the message.
				ResultadoOperacao<List<EnviarWhatsappOutput>> retornoTexto = _EnviarTexto(sessao, dadosEnvio);
				retornoTexto = _ReenviarTextoAposRecuperarSessaoSeNecessario(sessao, dadosEnvio, retornoTexto);
				if (retornoTexto.Status != StatusOperacao.SUCESSO)
				{
					log.Error($"Erro ao enviar texto do Pix a Prazo por WhatsApp. Pedido [{dados.NumeroPedido}]: {retornoTexto.Erro?.Mensagem}");
					return Falha("E000C", retornoTexto.Erro?.Mensagem ?? "Erro ao enviar mensagem de texto via MuWhatsapp.", resultado);
				}

				ResultadoOperacao<List<RespostaEnvioImagemOutput>> retornoArquivo = _EnviarArquivo(sessao, dadosEnvio);
				retornoArquivo = _ReenviarArquivoAposRecuperarSessaoSeNecessario(sessao, dadosEnvio, retornoArquivo);
				if (retornoArquivo.Status != StatusOperacao.SUCESSO)
				{
					log.Error($"Erro ao enviar arquivo HTML do Pix a Prazo por WhatsApp. Pedido [{dados.NumeroPedido}]: {retornoArquivo.Erro?.Mensagem}");
					return Falha("E000C", retornoArquivo.Erro?.Mensagem ?? "Erro ao enviar arquivo via MuWhatsapp.", resultado);
				}

				return new ResultadoOperacao<EnviarWhatsappPixAPrazoOutput>
				{
					Status = StatusOperacao.SUCESSO,
					Resultado = resultado,
					Erro = null
				};
			}
			catch (Exception ex)
			{
				// Any exception from the database, file writing or the API calls becomes an
				// operation result instead of being thrown to the caller.
				return ObterResultadoOperacaoParaExcecao<EnviarWhatsappPixAPrazoOutput>.Obter(ex);
			}
		}

		/// <summary>
		/// Loads both categories in one query and chooses in memory. Example: rows WHATSAPP "  "
		/// and CELULAR " 11999 " skip the blank WhatsApp and return "11999". With no OrderBy, which
		/// of several entries in the same category counts as first is left to the database.
		/// </summary>
		public virtual string ObterTelefoneCliente(int oidItemCliente, EnterpriseDBContext dbContext)
		{
			var comunicacoes = dbContext.Comunicacoes
				.AsNoTracking()
				.Where(c =>
					c.ItemOid == oidItemCliente &&
					(c.CategoriaOid == (int)EnumComunicacaoCategoria.WHATSAPP ||
					 c.CategoriaOid == (int)EnumComunicacaoCategoria.CELULAR))
				.Select(c => new
				{
					c.CategoriaOid,
					c.Valor
				})
				.ToList();

			string telefoneWhatsApp = comunicacoes
				.Where(c => c.CategoriaOid == (int)EnumComunicacaoCategoria.WHATSAPP && !string.IsNullOrWhiteSpace(c.Valor))
				.Select(c => c.Valor)
				.FirstOrDefault();

			if (!string.IsNullOrWhiteSpace(telefoneWhatsApp))
			{
				return telefoneWhatsApp.Trim();
			}

			return comunicacoes
				.Where(c => c.CategoriaOid == (int)EnumComunicacaoCategoria.CELULAR && !string.IsNullOrWhiteSpace(c.Valor))
				.Select(c => c.Valor?.Trim())
				.FirstOrDefault();
		}

		/// <summary>
		/// Example with codigoFilial " 12 ": "Filial_12" is used if it has a token and is
		/// connected. If it has a token but is not connected, "SessaoPadrao" is used when that one
		/// also has a token, and otherwise "Filial_12" is still used. If "Filial_12" has no token,
		/// or the code is blank, "SessaoPadrao" is returned.
		/// </summary>
		public string ObterSessao(string codigoFilial)
		{
			string sessaoPadrao = "SessaoPadrao";

			if (!string.IsNullOrWhiteSpace(codigoFilial))
			{
				string sessaoFilial = $"Filial_{codigoFilial.Trim()}";
				if (_SessaoDisponivelParaEnvio(sessaoFilial))
				{
					return sessaoFilial;
				}

				if (_TokenExiste(sessaoFilial) && _TokenExiste(sessaoPadrao))
				{
					log.Info($"Sessao [{sessaoFilial}] possui token, mas nao esta conectada. Usando [{sessaoPadrao}] para envio do Pix a Prazo.");
					return sessaoPadrao;
				}

				if (_TokenExiste(sessaoFilial))
				{
					return sessaoFilial;
				}
			}

			return sessaoPadrao;
		}

		private bool _SessaoDisponivelParaEnvio(string sessao)
		{
			return _TokenExiste(sessao) && _SessaoEstaConectada(sessao);
		}

		protected virtual bool _TokenExiste(string sessao)
		{
			return TokenStorageWhatsapp.TokenExists(sessao);
		}

		/// <summary>
		/// Any exception during the check counts as not connected, so session selection falls back
		/// instead of failing.
		/// </summary>
		protected virtual bool _SessaoEstaConectada(string sessao)
		{
			try
			{
				VerificarConexaoSessao verificar = new VerificarConexaoSessao();
				ResultadoOperacao<bool> verificacao = verificar._(sessao);
				return verificacao.Status == StatusOperacao.SUCESSO && verificacao.Resultado;
			}
			catch
			{
				return false;
			}
		}

		protected virtual ResultadoOperacao<bool> _ValidarDisponibilidadeMuWhatsapp()
		{
			return new ValidarDisponibilidadeMuWhatsapp().Executar();
		}

		protected virtual ResultadoOperacao<List<EnviarWhatsappOutput>> _EnviarTexto(string sessao, EnviarMensagemWhatsappInput dadosEnvio)
		{
			EnviarWhatsapp enviarWhatsapp = new EnviarWhatsapp();
			return enviarWhatsapp.Execute(sessao, dadosEnvio, null);
		}

		protected virtual ResultadoOperacao<List<RespostaEnvioImagemOutput>> _EnviarArquivo(string sessao, EnviarMensagemWhatsappInput dadosEnvio)
		{
			EnviarArquivo enviarArquivo = new EnviarArquivo();
			return enviarArquivo.Execute(sessao, dadosEnvio, null);
		}

		protected virtual ResultadoOperacao<InicioSessaoOutput> _IniciarSessao(string sessao)
		{
			IniciarSessao iniciarSessao = new IniciarSessao();
			return iniciarSessao._(sessao, false);
		}

		/// <summary>
		/// When the error does not mention a disconnected session, or the session cannot be
		/// started, the original failed result comes back unchanged, so Executar logs the first
		/// error. The resend happens once, and a second failure is returned as is.
		/// </summary>
		private ResultadoOperacao<List<EnviarWhatsappOutput>> _ReenviarTextoAposRecuperarSessaoSeNecessario(
			string sessao,
			EnviarMensagemWhatsappInput dadosEnvio,
			ResultadoOperacao<List<EnviarWhatsappOutput>> resultadoEnvio)
		{
			if (!_ErroIndicaSessaoDesconectada(resultadoEnvio?.Erro?.Mensagem))
			{
				return resultadoEnvio;
			}

			log.Info($"Sessao [{sessao}] desconectada ao enviar texto do Pix a Prazo. Tentando iniciar a sessao e reenviar uma vez.");
			if (!_TentarIniciarSessao(sessao))
			{
				return resultadoEnvio;
			}

			return _EnviarTexto(sessao, dadosEnvio);
		}

		/// <summary>
		/// Mirrors the text retry for the file send, using the same rules and the same one-attempt
		/// limit.
		/// </summary>
		private ResultadoOperacao<List<RespostaEnvioImagemOutput>> _ReenviarArquivoAposRecuperarSessaoSeNecessario(
			string sessao,
			EnviarMensagemWhatsappInput dadosEnvio,
			ResultadoOperacao<List<RespostaEnvioImagemOutput>> resultadoEnvio)
		{
			if (!_ErroIndicaSessaoDesconectada(resultadoEnvio?.Erro?.Mensagem))
			{
				return resultadoEnvio;
			}

			log.Info($"Sessao [{sessao}] desconectada ao enviar arquivo do Pix a Prazo. Tentando iniciar a sessao e reenviar uma vez.");
			if (!_TentarIniciarSessao(sessao))
			{
				return resultadoEnvio;
			}

			return _EnviarArquivo(sessao, dadosEnvio);
		}

		/// <summary>
		/// Returns true even when the connection is not yet confirmed after the start, so a resend
		/// is still attempted. It returns false only when the start call fails or throws.
		/// </summary>
		private bool _TentarIniciarSessao(string sessao)
		{
			try
			{
				ResultadoOperacao<InicioSessaoOutput> iniciar = _IniciarSessao(sessao);
				if (iniciar.Status != StatusOperacao.SUCESSO)
				{
					log.Error($"Nao foi possivel iniciar a sessao [{sessao}] para reenviar Pix a Prazo: {iniciar.Erro?.Mensagem}");
					return false;
				}

				if (!_SessaoEstaConectada(sessao))
				{
					log.Info($"Sessao [{sessao}] ainda nao confirmou conexao apos start-session. O envio sera tentado novamente mesmo assim.");
				}

				return true;
			}
			catch (Exception ex)
			{
				log.Error($"Excecao ao iniciar a sessao [{sessao}] para reenviar Pix a Prazo: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// A null or blank message returns false, so results without an error never trigger a
		/// retry. Otherwise it matches "desconectada" without regard to case, or whatever
		/// EnviarWhatsapp recognizes as a disconnected-session reply.
		/// </summary>
		private static bool _ErroIndicaSessaoDesconectada(string mensagem)
		{
			if (string.IsNullOrWhiteSpace(mensagem))
			{
				return false;
			}

			return mensagem.IndexOf("desconectada", StringComparison.OrdinalIgnoreCase) >= 0 ||
				   EnviarWhatsapp.RetornoIndicaSessaoDesconectada(mensagem);
		}

		/// <summary>
		/// Fills in the message template from the input. The Pix copy-and-paste code is not among
		/// the mask values, so it reaches the customer only inside the HTML attachment.
		/// </summary>
		public string SubstituirMascaras(string texto, EnviarWhatsappPixAPrazoInput dados)
		{
			PixPrazoMascarasDados dadosMascaras = new PixPrazoMascarasDados
			{
				NomeCliente = dados.NomeCliente,
				NumeroPedido = dados.NumeroPedido,
				Valor = dados.Valor,
				DataVencimento = dados.DataVencimento,
				NomeEmpresa = dados.NomeEmpresa,
			};

			return PixPrazoMascaras.Substituir(texto, dadosMascaras);
		}

		private readonly Log log = new Log(nameof(EnviarWhatsappPixAPrazo));

		/// <summary>
		/// The codigo values used in this class are E000A for missing or invalid customer data and
		/// E000C for API or session problems. The resultado argument is passed only on send
		/// failures, when the HTML file already exists.
		/// </summary>
		private static ResultadoOperacao<EnviarWhatsappPixAPrazoOutput> Falha(
			string codigo,
			string mensagem,
			EnviarWhatsappPixAPrazoOutput resultado = null)
		{
			return new ResultadoOperacao<EnviarWhatsappPixAPrazoOutput>
			{
				Status = StatusOperacao.ERRO,
				Resultado = resultado,
				Erro = new ErroSistema
				{
					CodigoErro = codigo,
					Mensagem = mensagem
				}
			};
		}
	}
}
