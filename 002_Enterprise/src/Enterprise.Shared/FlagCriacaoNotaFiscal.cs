/*
 * Where a nota fiscal was created, coded as 0, 1 and 2.
 */
namespace Enterprise
{
    public enum FlagCriacaoNotaFiscal
    {
        CriadoNoTrade = 0,
        CriadoNoMasterEn = 1,
        CriadoNoMasterEnViaImportacaoXml = 2,
    }
}
