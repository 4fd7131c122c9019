/*
 * Rule for typing item quantities, where 0 (the default) allows typing them.
 */
namespace Enterprise
{
	public enum DigitacaoQuantidadeItensCaixa
	{
		Permite = 0,
		NaoPermite = 1,
		ObrigatorioAntesLeituraCodigoBarras = 2
	}
}
