namespace Enterprise.Validacoes;

public class ValidarTipoPessoa
{
    /// <summary>
    /// Retorna o tipo do documento através do CpfCnpj
    /// </summary>
    /// <param name="cpfCnpj"></param>
    /// <returns></returns>
    public TipoPessoa ObterTipoPessoa(string cpfCnpj)
    {
        // Only '.', '-' and '/' are removed; spaces or other characters change the length and give
        // INDETERMINADO.
        return cpfCnpj.Replace(".", "").Replace("-", "").Replace("/", "").Length switch
        {
            14 => TipoPessoa.JURIDICA,
            11 => TipoPessoa.FISICA,
            _ => TipoPessoa.INDETERMINADO,
        };
    }
}
