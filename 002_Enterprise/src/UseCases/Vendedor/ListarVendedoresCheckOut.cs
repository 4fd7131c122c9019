/*
 * Output records for the checkout seller listing. A wrapper holds a list of VendedorCheckOutOutPut
 * entries, each with codes, name, OIDs, an optional AreaDeVenda and a nullable Inativo flag.
 */
using Enterprise.DB;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Vendedor
{
	public record ListarVendedoresCheckOutOutPut
	{
		public List<VendedorCheckOutOutPut> Vendedores { get; set; }
	}


	public record VendedorCheckOutOutPut
	{
		public string Codigo { get; set; }

		public string Nome { get; set; }

		public int Oid { get; set; }

		public string CodigoFilial { get; set; }

		public string CodigoGerente { get; set; }

		public int PessoaOid { get; set; }

		public int? AreaDeVenda { get; set; }

		public bool? Inativo { get; set; }
	}
}
