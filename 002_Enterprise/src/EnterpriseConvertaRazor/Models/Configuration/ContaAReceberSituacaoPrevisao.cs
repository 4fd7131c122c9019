namespace Enterprise.Models
{
    /// <summary>
    /// Situação da previsão de uma conta a receber, calculada pelo job de previsão
    /// (coluna SITUACAOPREVISAO): -1 = documento sem previsão, 0 = não analisado pelo job,
    /// 1 = atrasado, 2 = em dia, 3 = em previsão.
    /// </summary>
    public enum ContaAReceberSituacaoPrevisao
    {
        SemPrevisao = -1,
        NaoAnalisado = 0,
        EmAtraso = 1,
        EmDia = 2,
        EmPrevisao = 3
    }
}
