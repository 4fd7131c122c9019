using System.Collections.Generic;

namespace Enterprise.UseCases.LojaCompra
{
	/// <summary>
	/// Search envelope. LojasCompras is empty, not null, when nothing matches.
	/// </summary>
	public record BuscarLojasComprasOutput
	{
		public List<LojaCompraOutput> LojasCompras { get; set; }
	}

	/// <summary>
	/// Loja de compra (pessoa jurídica classificada numa descendência de LOJA_COMPRA) com suas especializações.
	/// </summary>
	public record LojaCompraOutput
	{
		public int Oid { get; set; }
		public string Nome { get; set; }
		public string Cnpj { get; set; }
		public List<EspecializacaoLojaCompraOutput> Especializacoes { get; set; }
	}

	/// <summary>
	/// Categoria (descendente de LOJA_COMPRA) em que a loja de compra está classificada.
	/// </summary>
	public record EspecializacaoLojaCompraOutput
	{
		/// <summary>
		/// OidTipo and Tipo hold the matching category's Oid and Nome.
		/// </summary>
		public int OidTipo { get; set; }
		public string Tipo { get; set; }

		public EspecializacaoLojaCompraOutput(int oidTipo, string tipo)
		{
			OidTipo = oidTipo;
			Tipo = tipo;
		}
	}
}
