namespace Enterprise.Utils;

public partial class Constantes
{
    /// <summary>
    /// Status devolvidos pela API Neocredit no retorno do processamento (pedido e limite de crédito),
    /// como as mensagens de validação de ProcessarRetornoNeocredit os listam.
    /// </summary>
    public static class Neocredit
    {
        public static class Status
        {
            public static class Pedido
            {
                public const string LIBERADO = "LIBERADO";
                public const string BLOQUEADO = "BLOQUEADO";
                public static readonly string[] Validos = { LIBERADO, BLOQUEADO };
            }

            public static class LimiteCredito
            {
                public const string APROVADO = "APROVADO";
                public const string APROVADO_PARCIALMENTE = "APROVADO_PARCIALMENTE";
                public const string NEGADO = "NEGADO";
                public static readonly string[] Validos = { APROVADO, APROVADO_PARCIALMENTE, NEGADO };
            }
        }
    }
}
