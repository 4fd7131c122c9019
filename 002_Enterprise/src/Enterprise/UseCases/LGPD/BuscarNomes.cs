/*
 * Checks a CPF and, if it is valid, gathers every non-blank name stored against that document
 * across many tables of the database context, returning them in a ResultadoOperacao. Executar
 * validates first and builds an E000A error result for an invalid CPF, while any exception becomes
 * a result through ObterResultadoOperacaoParaExcecao. _ObterNoBanco runs one query per table,
 * matching some columns to the CPF as given and others to a copy with special characters removed.
 * It then drops a placeholder value and merges names that differ only in accents, punctuation or
 * case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.LGPD
{
    public class BuscarNomes
    {
		/// <summary>
		/// Exceptions are caught and returned with the rest of the result, and the cpf is handed to
		/// _ObterNoBanco unchanged, not normalized.
		/// </summary>
		public ResultadoOperacao<List<string>> Executar(string cpf, EnterpriseDBContext dbContext)
		{
			try
			{
				return Validadores.ValidarCpf(cpf) ? _ObterNoBanco(cpf, dbContext) : new ResultadoOperacao<List<string>>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A", 
                    new Dictionary<string, string>
                    {
                        { "%mensagem", "CPF informado inválido." }
                    })
                    }
                };
			}
			catch (Exception e)
			{
                // Because every query sits inside this try, a failure in any one query discards
                // the names already collected by the earlier ones.
                return ObterResultadoOperacaoParaExcecao<List<string>>.Obter(e);
            }
		}

        private ResultadoOperacao<List<string>> _ObterNoBanco(string cpf, EnterpriseDBContext dbContext)
		{
			var resultado = new List<string>();
            // Queries against cpfFormatado match only stored values without the characters the
            // helper removes, while those against cpf need the stored value, after Trim, to equal
            // the input exactly as passed.
            var cpfFormatado = FormatarTexto.RemoverCaracteresEspeciais(cpf);
			// Each query ends in ToList, so every table costs a separate database round trip, run
			// in this order.
			resultado.AddRange(dbContext
				.Pessoas
				.Where(x => !string.IsNullOrWhiteSpace(x.Nome) && x.Identificador.Trim() == cpf)
				.Select(n => n.Nome)
				.ToList());
			// Distinct appears on only some queries, and duplicates from the others are removed by
			// the final aggregation anyway.
			resultado.AddRange(dbContext
				.ClienteNota
				.Where(x => !string.IsNullOrWhiteSpace(x.Nome) && x.Cnpj.Trim() == cpf)
				.Select(n => n.Nome)
				.Distinct()
				.ToList());
			resultado.AddRange(dbContext
				.ComplementoNotaFiscalFaturamento
				.Where(x => !string.IsNullOrWhiteSpace(x.RazaoSocial) && x.Cgc.Trim() == cpf)
				.Select(n => n.RazaoSocial)
				.Distinct()
				.ToList());
			resultado.AddRange(dbContext
				.DadosNotaNfe
				.Where(x => !string.IsNullOrWhiteSpace(x.NomeDestinatario) && x.Cnpjd.Trim() == cpfFormatado)
				.Select(n => n.NomeDestinatario)
				.Distinct()
				.ToList());
			resultado.AddRange(dbContext
				.Transportadoras
				.Where(x => !string.IsNullOrWhiteSpace(x.Nome) && x.CgcCpf.Trim() == cpfFormatado)
				.Select(n => n.Nome)
				.ToList());
			// Transportadoras is read twice, so a carrier's Apelido is collected as a name
			// alongside its Nome.
			resultado.AddRange(dbContext
				.Transportadoras
				.Where(x => !string.IsNullOrWhiteSpace(x.Apelido) && x.CgcCpf.Trim() == cpfFormatado)
				.Select(n => n.Apelido)
				.ToList());
			resultado.AddRange(dbContext
				.MUEFDPContabilista
				.Where(x => !string.IsNullOrWhiteSpace(x.Nome) && x.Cpf.Trim() == cpf)
				.Select(n => n.Nome)
				.ToList());
			resultado.AddRange(dbContext
				.DadosTransporteNfe
				.Where(x => !string.IsNullOrWhiteSpace(x.Nome) && x.Cpf.Trim() == cpfFormatado)
				.Select(n => n.Nome)
				.ToList());
			resultado.AddRange(dbContext
				.ManifestoCarga
				.Where(x => !string.IsNullOrWhiteSpace(x.NomeProprietario) && x.CgcCpfProprietario.Trim() == cpfFormatado)
				.Select(n => n.NomeProprietario)
				.ToList());
			resultado.AddRange(dbContext
				.ManifestoCargaCondutor
				.Where(x => !string.IsNullOrWhiteSpace(x.Nome) && x.Cpf.Trim() == cpfFormatado)
				.Select(n => n.Nome)
				.ToList());
			resultado.AddRange(dbContext
				.ManifestoCargaReboque
				.Where(x => !string.IsNullOrWhiteSpace(x.NomeProprietario) && x.CgcCpfProprietario.Trim() == cpfFormatado)
				.Select(n => n.NomeProprietario)
				.ToList());
			resultado.AddRange(dbContext
				.MUSPEDCTBSignatario
				.Where(x => !string.IsNullOrWhiteSpace(x.Nome) && x.Cpf.Trim() == cpfFormatado)
				.Select(n => n.Nome)
				.ToList());
			resultado.AddRange(dbContext
				.ReinfR1000
				.Where(x => !string.IsNullOrWhiteSpace(x.ContatoNome) && x.ContatoCpf.Trim() == cpfFormatado)
				.Select(n => n.ContatoNome)
				.ToList());
			resultado.AddRange(dbContext
				.ReinfR2099
				.Where(x => !string.IsNullOrWhiteSpace(x.ResponsavelNome) && x.ResponsavelCpf.Trim() == cpfFormatado)
				.Select(n => n.ResponsavelNome)
				.ToList());
			resultado.AddRange(dbContext
				.TransportadoraCondutores
				.Where(x => !string.IsNullOrWhiteSpace(x.Nome) && x.Cpf.Trim() == cpfFormatado)
				.Select(n => n.Nome)
				.ToList());
			resultado.AddRange(dbContext
				.TransportadoraMotoristas
				.Where(x => !string.IsNullOrWhiteSpace(x.Nome) && x.CgcCpf.Trim() == cpf)
				.Select(n => n.Nome)
				.ToList());
			resultado.AddRange(dbContext
				.MUSPEDCTBDadosAdicionais
				.Where(x => !string.IsNullOrWhiteSpace(x.NomeAuditor) && x.CpfCnpjAuditor.Trim() == cpf)
				.Select(n => n.NomeAuditor)
				.ToList());
			resultado.AddRange(dbContext
				.MUSPEDCTBParticpante
				.Where(x => !string.IsNullOrWhiteSpace(x.Nome) && x.CpfCnpj.Trim() == cpf)
				.Select(n => n.Nome)
				.ToList());
			resultado.AddRange(dbContext
				.Pedidos
				.Where(x => !string.IsNullOrWhiteSpace(x.RazaoCliente) && x.CpfCnpjCliente.Trim() == cpf)
				.Select(n => n.RazaoCliente)
				.ToList());
			// The match uses the client document on the related Pedido, reached through
			// VendaRegistradaCaixa, not a column on the payment row.
			resultado.AddRange(dbContext
				.LancamentosRecebimentosDocumentosAVista
				.Include(x => x.VendaRegistradaCaixa)
				.ThenInclude(x => x.Pedido)
				.Where(x => !string.IsNullOrWhiteSpace(x.NomeEmitente) && x.VendaRegistradaCaixa.Pedido.CpfCnpjCliente.Trim() == cpf)
				.Select(x => x.NomeEmitente)
				.ToList());
				
				// This comparison is exact and case-sensitive and runs before uppercasing, so a
				// lowercase variant of the placeholder stays in the list.
				resultado.RemoveAll(x => x == "(INDETERMINADO)");
			
			return new ResultadoOperacao<List<string>>
			{
				Resultado = resultado.Aggregate(new List<string>(), (lista, elemento) =>
					{
						// A name is added only when no accepted name has the same value after
						// removing special characters and accents and uppercasing, so "José Silva"
						// after "JOSE SILVA" is dropped and only the first spelling seen is kept.
						if (lista?.Where(x => FormatarTexto.RemoverCaracteresEspeciaisEAcentos(x).ToUpper() == FormatarTexto.RemoverCaracteresEspeciaisEAcentos(elemento).ToUpper()).SingleOrDefault() == null)
						{
							if (!string.IsNullOrWhiteSpace(elemento))
							{
								// Accepted names are stored uppercased and trimmed, so the result
								// never keeps the original casing.
								lista.Add(elemento.ToUpper().Trim());
							}
						}
						// The accumulator is re-sorted after every element, so the final list
						// comes out in default string order.
						return lista.OrderBy(x => x).ToList();
					}),
				Erro = null,
				Status = StatusOperacao.SUCESSO
			};
		}
    }
}
