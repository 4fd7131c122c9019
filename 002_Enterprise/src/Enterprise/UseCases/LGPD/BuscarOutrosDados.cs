/*
 * Collects identifiers linked to a CPF across many tables: vehicle plates, CRC and RNTRC numbers,
 * registrations, licences, bank details and additional-record values. Executar validates the CPF
 * and either returns an E000A error result or runs _ObterNoBanco. That method issues one query per
 * source and appends each projection to one list, then removes near-duplicates and sorts by Tipo.
 * Any exception, including a database failure, is turned into an error result by
 * ObterResultadoOperacaoParaExcecao rather than thrown to the caller. The context is supplied by
 * the caller and is only read here.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.LGPD
{
	public class BuscarOutrosDados
	{
		/// <summary>
		/// An invalid CPF yields a null Resultado with status ERRO, and the error text is passed
		/// into the E000A message through the %mensagem placeholder.
		/// </summary>
		public ResultadoOperacao<List<BuscarOutrosDadosOutput>> Executar(string cpf, EnterpriseDBContext dbContext)
		{
			try
			{
				ResultadoOperacao<List<BuscarOutrosDadosOutput>> resultado = Validadores.ValidarCpf(cpf)
					? _ObterNoBanco(cpf, dbContext)
					: new()
					{
						Resultado = null,
						Status = StatusOperacao.ERRO,
						Erro = new()
						{
							CodigoErro = "E000A",
							Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", "CPF informado inválido." } })
						}
					};

				return resultado;
			}
			catch (Exception ex)
			{
				return ObterResultadoOperacaoParaExcecao<List<BuscarOutrosDadosOutput>>.Obter(ex);
			}
		}
		/// <summary>
		/// Builds the optional suffix for composite values: null or blank gives an empty string,
		/// otherwise a comma, a space and the trimmed text, so " 4 " becomes ", 4" and a missing
		/// part adds no stray separator.
		/// </summary>
		private static string FormatarTextoOutrosDados(string variavel) => string.IsNullOrWhiteSpace(variavel) ? "" : $", {variavel.Trim()}";

		private ResultadoOperacao<List<BuscarOutrosDadosOutput>> _ObterNoBanco(string cpf, EnterpriseDBContext dbContext)
		{

			List<BuscarOutrosDadosOutput> listaFinal = [];
			// Stripped form of the CPF; some sources below compare against it and others against
			// cpf as received, so a row matches only if its stored format fits the variant its
			// query uses.
			string cpfFormatado = cpf.RemoverCaracteresEspeciais();

			///Transportadora
			listaFinal.AddRange(dbContext.Transportadoras.Where(x => x.CgcCpf.Trim() == cpfFormatado)
							.Select(x => new BuscarOutrosDadosOutput { Tipo = "PLACA", Valor = x.Placa.Trim().ToUpper() }).Distinct().ToList());

			///ComplementoNotaFiscalFaturamento
			listaFinal.AddRange(dbContext.ComplementoNotaFiscalFaturamento.Where(x => x.Cgc.Trim() == cpf)
							.Select(x => new BuscarOutrosDadosOutput { Tipo = "PLACA", Valor = x.Placa.Trim().ToUpper() }).Distinct().ToList());

			///MUEFDPContabilista
			listaFinal.AddRange(dbContext.MUEFDPContabilista.Where(x => x.Cpf.Trim() == cpf)
							.Select(x => new BuscarOutrosDadosOutput { Tipo = "CRC", Valor = x.Crc.Trim().ToUpper() }).Distinct().ToList());

			///DadosTransporteNfe
			listaFinal.AddRange(dbContext.DadosTransporteNfe.Where(x => x.Cpf.Trim() == cpfFormatado)
							.Select(x => new BuscarOutrosDadosOutput { Tipo = "RNTRC", Valor = x.Rntc.Trim().ToUpper() }).Distinct().ToList());
			// A second query over the same rows yields the plate separately, so one source row can
			// contribute two entries with different Tipo.
			listaFinal.AddRange(dbContext.DadosTransporteNfe.Where(x => x.Cpf.Trim() == cpfFormatado)
							.Select(x => new BuscarOutrosDadosOutput { Tipo = "PLACA", Valor = x.Placa.Trim().ToUpper() }).Distinct().ToList());

			///ManifestoCarga
			listaFinal.AddRange(dbContext.ManifestoCarga.Where(x => x.CgcCpfProprietario.Trim() == cpfFormatado)
							.Select(x => new BuscarOutrosDadosOutput { Tipo = "RNTRC", Valor = x.RntrcProprietario.ToString().Trim().ToUpper() }).Distinct().ToList());
			listaFinal.AddRange(dbContext.ManifestoCarga.Where(x => x.CgcCpfProprietario.Trim() == cpfFormatado)
							.Select(x => new BuscarOutrosDadosOutput { Tipo = "PLACA", Valor = x.Placa.Trim().ToUpper() }).Distinct().ToList());

			///ManifestoCargaReboque
			listaFinal.AddRange(dbContext.ManifestoCargaReboque.Where(x => x.CgcCpfProprietario.Trim() == cpfFormatado)
							.Select(x => new BuscarOutrosDadosOutput { Tipo = "RNTRC", Valor = x.RntrcProprietario.ToString().Trim().ToUpper() }).Distinct().ToList());
			listaFinal.AddRange(dbContext.ManifestoCargaReboque.Where(x => x.CgcCpfProprietario.Trim() == cpfFormatado)
							.Select(x => new BuscarOutrosDadosOutput { Tipo = "PLACA", Valor = x.Placa.Trim().ToUpper() }).Distinct().ToList());

			///MUSPEDCTBSignatario
			listaFinal.AddRange(dbContext.MUSPEDCTBSignatario.Where(x => x.Cpf.Trim() == cpfFormatado)
							.Select(x => new BuscarOutrosDadosOutput { Tipo = "CRC/NÚMERO SEQUENCIAL", Valor = $"{x.Crc.Trim()}{FormatarTextoOutrosDados(x.NumeroSequenciaCrc)}".ToUpper() }).Distinct().ToList());

			///TransportadoraMotorista
			listaFinal.AddRange(dbContext.TransportadoraMotoristas.Where(x => x.CgcCpf.Trim() == cpf)
							.Select(x => new BuscarOutrosDadosOutput { Tipo = "REGISTRO", Valor = x.NumeroRegistro.Trim().ToUpper() }).Distinct().ToList());
			listaFinal.AddRange(dbContext.TransportadoraMotoristas.Where(x => x.CgcCpf.Trim() == cpf)
							.Select(x => new BuscarOutrosDadosOutput { Tipo = "HABILITAÇÃO", Valor = x.NumeroHabilitacao.Trim().ToUpper() }).Distinct().ToList());

			///MUSPEDCTBDadosAdicionais
			listaFinal.AddRange(dbContext.MUSPEDCTBDadosAdicionais.Where(x => x.CpfCnpjAuditor.Trim() == cpf)
							.Select(x => new BuscarOutrosDadosOutput { Tipo = "REGISTRO", Valor = x.RegistroAuditor.Trim().ToUpper() }).Distinct().ToList());

			///Pedido
			listaFinal.AddRange(dbContext.Pedidos.Include(x => x.ComplementoPedidoVenda).Where(x => x.CpfCnpjCliente == cpf && x.ComplementoPedidoVenda.Placa != null)
							.Select(x => new BuscarOutrosDadosOutput { Tipo = "PLACA", Valor = x.ComplementoPedidoVenda.Placa.Trim().ToUpper() }).Distinct().ToList());

			///LancamentoRecebimentoDocumentoAVista
			listaFinal.AddRange(dbContext.LancamentosRecebimentosDocumentosAVista.Include(x => x.VendaRegistradaCaixa).ThenInclude(x => x.Pedido).Where(x => x.VendaRegistradaCaixa.Pedido.CpfCnpjCliente.Trim() == cpf)
							.Select(x => new BuscarOutrosDadosOutput { Tipo = "BANCO/AGÊNCIA/CONTA", Valor = $"{x.NumeroBanco}{FormatarTextoOutrosDados(x.NumeroAgencia)}{FormatarTextoOutrosDados(x.NumeroConta)}".ToUpper() }).Distinct().ToList());

			//PESSOA ADICIONAL
			List<int> oid = dbContext.Pessoas.Where(x => x.Identificador.Trim() == cpf).Select(x => x.Oid).ToList();
			// Only Aditivo rows attached to the Pessoa ids in oid qualify, further narrowed by
			// fixed category and id values; Tipo comes from the DadoAdicional's own Valor rather
			// than a constant, and an empty oid list matches nothing.
			listaFinal.AddRange(dbContext.Aditivos.Include(x => x.DadoAdicional).ThenInclude(x => x.Categoria)
				.Where(x => x.DadoAdicional.Categoria.CategoriaPaiOid == 1012
							&& x.DadoAdicional.Categoria.NomeInterno.StartsWith("FICHA_")
							&& x.DadoAdicionalOid > 100000
							&& oid.Contains(x.ItemOid))
							.Select(x => new BuscarOutrosDadosOutput { Tipo = x.DadoAdicional.Valor.ToUpper(), Valor = x.ValorTexto.Trim().ToUpper() }).Distinct().ToList());

			//FORNECEDOR E CONDUTOR
			listaFinal.AddRange(dbContext.Aditivos.Include(x => x.DadoAdicional)
				.Where(x => (x.DadoAdicionalOid == 9044 || x.DadoAdicionalOid == 17648)
							&& oid.Contains(x.ItemOid))
			.Select(x => new BuscarOutrosDadosOutput { Tipo = x.DadoAdicional.Valor.ToUpper(), Valor = x.ValorTexto.Trim().ToUpper() }).Distinct().ToList());

			//PROPRIETARIO
			listaFinal.AddRange(dbContext.Aditivos.Include(x => x.DadoAdicional)
				.Where(x => x.DadoAdicionalOid == 16353
							&& oid.Contains(x.ItemOid))
			.Select(x => new BuscarOutrosDadosOutput { Tipo = x.DadoAdicional.Valor.ToUpper(), Valor = x.ValorDataHora.ToString().Trim().ToUpper() }).Distinct().ToList());

			// Status is SUCESSO even when no source matched, in which case the list is empty.
			ResultadoOperacao<List<BuscarOutrosDadosOutput>> resultado = new()
			{
				Resultado = [.. (listaFinal.Aggregate(new List<BuscarOutrosDadosOutput>(), (lista, elemento) =>
				{
					// An element is kept only when its Valor is not blank and no kept entry shares
					// its key, which is Valor passed through RemoverCaracteresEspeciaisEAcentos
					// with leading zeros trimmed; for example 0123 and 123 collide, and only the
					// first one seen survives, with its Tipo. A match blocks insertion, so at most
					// one kept entry shares a key and SingleOrDefault finds zero or one.
					if ((lista?.Where(x => x.Valor.RemoverCaracteresEspeciaisEAcentos().TrimStart('0') == elemento.Valor.RemoverCaracteresEspeciaisEAcentos().TrimStart('0')).SingleOrDefault()) is null && !string.IsNullOrWhiteSpace(elemento.Valor))
						lista.Add(elemento);

					// The accumulator is re-sorted by Tipo after every element, so the final list
					// is ordered by Tipo, while which duplicate survives follows the order of the
					// queries.
					return lista.OrderBy(x => x.Tipo).ToList();
				}))],
				Erro = null,
				Status = StatusOperacao.SUCESSO,
			};

			return resultado;
		}
	}
}
