/*
 * Holds the print-queue item constants: status integers (pending 0, reserved 1), the monitor
 * origin code, and the landscape and simplified format codes.
 */
namespace Enterprise.UseCases.MonitorImpressaoDanfe;

public static class SituacaoItemFila
{
    public const int Pendente = 0;
    public const int Reservado = 1;
}

public static class OrigemItemFila
{
    public const string Monitor = "M";
}

public static class FormatoItemFila
{
    public const string Paisagem = "2";
    public const string Simplificado = "S";
}
