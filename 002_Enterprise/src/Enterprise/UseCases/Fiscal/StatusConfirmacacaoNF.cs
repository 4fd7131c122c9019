namespace Enterprise.UseCases.Fiscal;

/// <summary>
/// Valores da coluna STATUSNF de CONTROLECONFIRMACAONF (ControleConfirmacaoNF.StatusNF, inteiro):
/// 0 = pendente (a listagem de notas aguardando confirmação filtra STATUSNF = 0),
/// 1 = confirmada (gravado por AtualizarStatusConfirmacaoNF).
/// </summary>
public static class StatusConfirmacacaoNF
{
    public const int Pendente = 0;
}
