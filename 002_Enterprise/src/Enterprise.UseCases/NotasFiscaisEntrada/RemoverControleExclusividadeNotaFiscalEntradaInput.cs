using System.Collections.Generic;

namespace Enterprise.UseCases.NotasFiscaisEntrada
{
	/*
	 * Classe para ser usada como input para a funcionalidade que remove o controle de exclusividade de alteração de notas fiscais de entrada*
	 */
	public record RemoverControleExclusividadeNotaFiscalEntradaInput
	{
		/// <summary>
		/// Declared nullable, so the list may arrive as null rather than empty.
		/// </summary>
		public List<int>? listaNumerosOrdens { get; set; }
	
	}
}
