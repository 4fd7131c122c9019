/*
 * Holds the outcome of a certificate validity check: validity window, whole days remaining, expiry
 * flag and a display message.
 */
using System;

namespace Enterprise.UseCases.CertificadoItau.Contratos;
public class ValidadeCertificadoResultado
{
    public bool CertificadoValido { get; set; }
    public DateTime ValidoDe { get; set; }
    public DateTime ValidoAte { get; set; }
    public int DiasRestantes { get; set; }
    public bool Expirado { get; set; }
    public string Mensagem { get; set; } = string.Empty;
}
