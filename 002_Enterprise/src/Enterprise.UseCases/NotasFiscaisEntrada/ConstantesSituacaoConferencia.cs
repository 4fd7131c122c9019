namespace Enterprise.Utils;

public partial class Constantes
{
    // Situação de conferência do item do pedido (ITEMCLICOMP.SITCONF): mesmos códigos do enum Enterprise.SituacaoConferencia
    public static class SituacaoConferenciaItem
    {
        public const string AGUARDANDO_CONFERENCIA = "1";
        public const string PARCIALMENTE_CONFERIDO = "2";
        public const string DISPENSADO_DE_CONFERENCIA = "4";
        public const string EM_PROCESSO_DE_SEPARACAO = "9";
    }

    // Situação da nota fiscal de entrada no log de operação (LOGOPERACAOENTRADASAIDA.SITNOTA)
    // "1" e "A" vêm das mensagens dos casos de uso ("aguardando conferência no ERP (Situação = 1)", "em uso no coletor (Situação = A)");
    // os demais seguem a tabela de situações de conferência (3 = conferido, aguardando a confirmação da entrada).
    public static class SituacaoConferenciaNotaFiscal
    {
        public const string AGUARDANDO_CONFERENCIA_MERCADORIA = "1";
        public const string AGUARDANDO_CONFIRMACAO_DA_ENTRADA = "3";
        public const string ENVIO_PARA_COLETOR = "A";
        public const string EM_MANUTENCAO = "M";
    }
}
