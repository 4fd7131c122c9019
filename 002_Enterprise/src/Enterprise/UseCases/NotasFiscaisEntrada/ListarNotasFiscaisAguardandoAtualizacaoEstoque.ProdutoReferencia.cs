/*
 * Declares two nested records of ListarNotasFiscaisAguardandoAtualizacaoEstoque; ProdutoReferencia
 * holds a product code, a reference and an EAN barcode.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.NotasFiscaisEntrada;

public partial class ListarNotasFiscaisAguardandoAtualizacaoEstoque
{
	public partial record ProdutoEmbalagem
	{
	}

	public record ProdutoReferencia
	{
		public string? CodigoProduto { get; set; }
		public string? Referencia { get; set; }
		public string? CodigoBarraEAN { get; set; }
	}
}
