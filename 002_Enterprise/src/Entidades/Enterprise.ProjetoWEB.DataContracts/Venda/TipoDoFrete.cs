/*
 * Freight contracting modes numbered 0 to 4 plus 9; 5 to 8 are unnamed, and the CIF member (0) is
 * the default.
 */
namespace Enterprise
{
    public enum TipoDoFrete
    {
        ContratacaoFretePorContaDoRemetente_CIF = 0,
        ContratacaoFretePorContaDoDestinatário_FOB = 1,
        ContratacaoFretePorContaDeTerceiros = 2,
        ContratacaoFretePorContaDoRemetente = 3,
        ContratacaoFretePorContaDoDestinatario = 4,
        SemOcorrenciaDeTransporte = 9 
    }
}
