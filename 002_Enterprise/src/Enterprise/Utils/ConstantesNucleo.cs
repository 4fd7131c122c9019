namespace Enterprise.Utils;

public partial class Constantes
{
    /// <summary>
    /// Oids até 7 são reservados: 7 é o oid "não informado" das referências; um oid válido é maior que ele.
    /// </summary>
    public const int OID_INVALIDO = 7;

    /// <summary>
    /// Valores gravados no log de operações (LogOperCad).
    /// </summary>
    public static class LogOperacao
    {
        /// <summary>
        /// Sistema que gravou o log (coluna SIST).
        /// </summary>
        public static class Sistema
        {
            public const string ENTERPRISE_API = "API";
            public const string WEB = "WEB";
        }
    }
}
