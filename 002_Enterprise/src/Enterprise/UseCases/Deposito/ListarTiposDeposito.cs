/*
 * Lists warehouses as code-and-name pairs, either all of them or only those matching a given code.
 * Executar rejects a null code, then _ContinuarAposValidacao fetches entities through a memoized
 * query and copies each one into a DepositoOutput. Exceptions become an error result instead of
 * propagating.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Enterprise.Utils;

namespace Enterprise.UseCases.Deposito;

public class ListarTiposDeposito {

	// ============================ PRINCIPAL ============================
	public ResultadoOperacao<List<DepositoOutput>> Executar(string codigoDeposito, EnterpriseDBContext dbContext) {
		try {

			ResultadoValidacao<string> validacao = this._ExecutarValidacoes(codigoDeposito, dbContext);
			if (!validacao.DadosValidos) {
				return new ResultadoOperacao<List<DepositoOutput>>() {
					Resultado = null,
					Status = StatusOperacao.ERRO,
					Erro = new ErroSistema {
						CodigoErro = "E000A",
						Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacao.Mensagem } })
					}
				};
			}

			var resultado = this._ContinuarAposValidacao(codigoDeposito, dbContext);
			return resultado;
		}
		catch (Exception err) {
			return ObterResultadoOperacaoParaExcecao<List<DepositoOutput>>.Obter(err);
		}
	}

	private ResultadoValidacao<string> _ExecutarValidacoes(string codigoDeposito, EnterpriseDBContext dbContext) {

		var pipelineValidacoes =
			new PipelineValidacoes<string>(codigoDeposito)
				.Adicionar(
					(string _) => codigoDeposito != null,
					(string _) => "Depósito inválido"
				)
		;

		return pipelineValidacoes.Executar();
	}

	private ResultadoOperacao<List<DepositoOutput>> _ContinuarAposValidacao(string codigoRelatorio, EnterpriseDBContext dBContext) {
		// Goes through the memoized delegate, keyed by the (code, context) pair and held per
		// instance.
		List<Models.Deposito> listaDeposito = this._obterListaDeposito((codigoRelatorio, dBContext));
		var output = new List<DepositoOutput>();

		listaDeposito.ForEach(deposito => {
			var novoDeposito = new DepositoOutput() {
				CodigoDeposito = deposito.CodigoDeposito,
				Nome = deposito.Nome
			};
			output.Add(novoDeposito);
		});


		// Succeeds with an empty list when no warehouse matches.
		return new ResultadoOperacao<List<DepositoOutput>>() {
			Resultado = output,
			Status = StatusOperacao.SUCESSO,
			Erro = null
		};
	}

	// ========================= OPERAÇÕES AUXILIARES ============================
	private Func<(string, EnterpriseDBContext), List<Models.Deposito>> _obterListaDeposito = new Utils.MemoizeOneArgument<(string, EnterpriseDBContext), List<Models.Deposito>>(
		input => {
			// An empty code returns every warehouse, and any other code returns only exact
			// matches. Rows are ordered by Nome descending, so names B, A, C come back as C, B, A.
			var depositos = input.Item2.Depositos
				.Where(d => string.IsNullOrEmpty(input.Item1) || d.CodigoDeposito == input.Item1)
				.OrderByDescending(d => d.Nome)
				.ToList();

			return depositos;
		}
	).Memoize();


	// ========================= CONTRATOS ============================
	public record ListarTiposDepositoOutput {
		public List<DepositoOutput> Depositos { get; set; }
	}

	/// <summary>
	/// Flat copy handed to callers in place of the Models.Deposito entity.
	/// </summary>
	public class DepositoOutput {
		public string CodigoDeposito { get; set; }
		public string Nome { get; set; }
	}
}
