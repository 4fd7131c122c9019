/*
 * Checks a 50-digit key by recomputing its last digit with a weighted modulo-11 sum and comparing
 * the two; any exception becomes an error result, and the database is not touched.
 */
using System;
using GalraRo.Core;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Pessoa;

namespace Enterprise.UseCases.NotaFiscalServico
{
    public class ValidarChaveAcessoNotaFiscalServico
    {
     
		public ResultadoOperacao<bool> Executar(string chave)
		{
			try
			{

				var resultado = new ResultadoOperacao<bool>
				{
					Status = StatusOperacao.SUCESSO,
					Resultado = _ValidarChaveNfseNacional(chave),
					Erro = null
				};

				return resultado;
			}
			catch (Exception e)
			{
				return Utils.ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
			}

		}
	
		private bool _ValidarChaveNfseNacional(string chave)
		{
			if (string.IsNullOrWhiteSpace(chave) || chave.Length != 50 || !chave.SomenteNumeros())
			{
				return false;
			}
		
			var c2 = chave.Substring(0, 49);
			var chaveDV = chave.Substring(49, 1);

			var soma = 0;
			var peso = 2;
			// Weights run from 2 to 9 starting at the rightmost of the first 49 digits, then
			// restart at 2. For example, a sum of 101 leaves remainder 2 and gives digit 9, while
			// a sum of 100 gives 10, which becomes 0.
			for (int i = c2.Length - 1; i >= 0; i--)
			{
				soma += c2.Substring(i, 1).ToInt32() * peso;
				peso++;

				if (peso > 9)
				{
					peso = 2;
				}
			}

			var avaliaFimAVerso = soma % 11;
			var calculoDigitoChave = 11 - avaliaFimAVerso;

			if (calculoDigitoChave >= 10)
			{
				calculoDigitoChave = 0;
			}

			return calculoDigitoChave.ToString().Trim() == chaveDV;
		}

	}
}
