/*
 * Entry-note checking rules fixed to integers that step by two from 37074 to 37082, then jump to
 * 37227 and 37228 for the combined serial-number and barcode rules.
 */
namespace Enterprise
{
    public enum TipoRegraParaConferenciaConfirmacaocaoDeNotaEntrada
    {
        Nenhuma = 37074,
        ExigeConferenciaCodigBarras = 37076,
        ExigeConferenciaCodigoBarrasConformeCadastroProdutos = 37078,
        ExigeConferenciaNumeroDeSerie = 37080,
        ExigeConfirmacaoo = 37082,
        ExigeConferenciNumeroDeSerie_e_CodigoBarras = 37227,
        ExigeConferenciNumeroDeSerie_e_CodigoBarrasConformeCadastroProdutos = 37228
    }
}
