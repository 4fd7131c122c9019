/*
 * Records with settable properties that carry the data for two kinds of received payment (a
 * check-style upfront payment and a card payment without Tef) and a reduced card result; being
 * records, two instances with equal property values compare equal.
 */
using System;

namespace Enterprise.UseCases.Recebimento
{
    public record GravarDocumentoRecebidoInputRecebeAVistaCheque
    {
        public int Tipo { get; set; }
        public DateTime Vencimento { get; set; }
        public decimal Valor { get; set; }
        public string NomeEmitente { get; set; }
        public string CpfCnpjEmitente { get; set; }
        public string CodigoBanco { get; set; }
        public string NumeroAgencia { get; set; }
        public string NumeroConta { get; set; }
        public string CodigoBarra { get; set; }
        public string NumeroDocumento { get; set; }
    }

    public record  GravarDocumentoRecebidoInputCartaoSemTef
    {
        public int OidAdministradora { get; set; }
        public int NumeroParcelas { get; set; }
        public decimal Valor { get; set; }
        public string Estabelecimento { get; set; }
        public string NsuAdministradora { get; set; }
        public string Autorizacao { get; set; }
        public string Terminal { get; set; }  
    }

    /// <summary>
    /// Keeps only three of the input card fields, so Estabelecimento, NsuAdministradora,
    /// Autorizacao and Terminal do not come back in this result.
    /// </summary>
    public record GravarDocumentoRecebidoOutputCartaoSemTef
    {
        public int OidAdministradora { get; set; } 
        public int NumeroParcelas { get; set; }
        public decimal Valor { get; set; }
    }
}
