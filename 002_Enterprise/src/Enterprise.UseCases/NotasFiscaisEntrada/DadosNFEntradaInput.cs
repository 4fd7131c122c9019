/*
 * A mutable record with public setters and no validation or behaviour of its own.
 */
using System;

using System.Collections.Generic;

using Enterprise.Models;

namespace Enterprise.UseCases.NotasFiscaisEntrada.Contratos
{
	/*
	 * Modelo de dados com informações da nota fiscal a ser inserida*
	 */

	public record DadosNFEntradaInput
	{
		public string NumeroNota { get; set; }
		public string Serie { get; set; }
		public int OidFornecedor { get; set; }
		public DateTime? DataEmissao { get; set; }
		public int NumeroOrdem { get; set; }
		public DateTime? DataCancelamento { get; set; }
		public string CodigoFilial { get; set; }
		public string? CodigoFilialTransferencia { get; set; }
		/// <summary>
		/// May be null, so readers must check it before iterating the items.
		/// </summary>
		public List<ItemNotaFiscalEntrada>? ItensNota { get; set; }
		public string SituacaoLote { get; set; }
		public string IntegracaoEstoque { get; set; }
		public string TPO { get; set; }
		/// <summary>
		/// A three-state flag: true, false or not set.
		/// </summary>
		public bool? Atualizado { get; set; }
		public ComplementoNotaFiscalEntrada ComplementoNotaFiscalEntrada { get; set; }
	}
}
