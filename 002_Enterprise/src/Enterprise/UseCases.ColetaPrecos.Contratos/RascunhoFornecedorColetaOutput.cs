/*
 * Holds one supplier's draft answer for a collection detail line: its own Oid, the supplier's Oid,
 * the DetalheColetaOid also carried by DadosProdutosColetaOutput, quantity, unit price, delivery
 * days and an unavailability flag.
 */
namespace Enterprise.UseCases.ColetaPrecos.Contratos
{
    public record RascunhoFornecedorColetaOutput
    {
        private int _oid;
        private int _fornecedorOid;
        private int _detalheColetaOid;
        /// <summary>
        /// Only the quantity is nullable here, while unit price and delivery days fall back to 0
        /// when never set.
        /// </summary>
        private decimal? _quantidade;
        private decimal _precoUnitario;
        private int _prazoEntregaEmDias;
        private bool _indisponivel;
        public int Oid { get => _oid; set => _oid = value; }
        public int FornecedorOid { get => _fornecedorOid; set => _fornecedorOid = value; }
        public int DetalheColetaOid { get => _detalheColetaOid; set => _detalheColetaOid = value; }
        public decimal? Quantidade { get => _quantidade; set => _quantidade = value; }
        public decimal PrecoUnitario { get => _precoUnitario; set => _precoUnitario = value; }
        public int PrazoEntregaEmDias { get => _prazoEntregaEmDias; set => _prazoEntregaEmDias = value; }
        public bool indisponivel { get => _indisponivel; set => _indisponivel = value; }
    }
}
