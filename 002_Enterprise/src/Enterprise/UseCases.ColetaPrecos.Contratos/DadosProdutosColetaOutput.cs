/*
 * Carries one product line of a price collection as a mutable record: the product's code, brand or
 * model and quantity, the DetalheColetaOid it belongs to, three nullable values filled in a draft,
 * and an unavailability flag. Being a record, two instances compare equal when all eight backing
 * fields match.
 */
namespace Enterprise.UseCases.ColetaPrecos.Contratos
{
    public record DadosProdutosColetaOutput
    {
        private string _produtoCodigo;
        private string _marcaOuModelo;
        private decimal _quantidade;
        private int _detalheColetaOid;
        /// <summary>
        /// The three draft values are nullable, so null can mark a value not yet filled in, kept
        /// apart from a filled zero.
        /// </summary>
        private decimal? _quantidadePreenchidaRascunho;
        private decimal? _precoUnitarioPreenchidoRascunho;
        private int? _prazoEntregaEmDiasPreenchidoRascunho;
        private bool _indisponivel;
        public string ProdutoCodigo { get => _produtoCodigo; set => _produtoCodigo = value; }
        public string MarcaOuModelo { get => _marcaOuModelo; set => _marcaOuModelo = value; }
        public decimal Quantidade { get => _quantidade; set => _quantidade = value; }
        public int DetalheColetaOid { get => _detalheColetaOid; set => _detalheColetaOid = value; }
        public decimal? QuantidadePreenchidaRascunho { get => _quantidadePreenchidaRascunho; set => _quantidadePreenchidaRascunho = value; }
        public decimal? PrecoUnitarioPreenchidoRascunho { get => _precoUnitarioPreenchidoRascunho; set => _precoUnitarioPreenchidoRascunho = value; }
        public int? PrazoEntregaEmDiasPreenchidoRascunho { get => _prazoEntregaEmDiasPreenchidoRascunho; set => _prazoEntregaEmDiasPreenchidoRascunho = value; }
        public bool indisponivel { get => _indisponivel; set => _indisponivel = value; }
    }
}
