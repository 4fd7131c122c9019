/*
 * Checks that the PEM certificate and private key returned by ObterKey and ObterCrt form a
 * matching pair that is valid at the current moment. Executar wraps the work so any exception
 * becomes an operation result instead of propagating. Inside, the folder and the PEM text are
 * checked first. The certificate is then parsed, the key is imported as RSA or else as ECDSA, and
 * the pair is matched by signing and verifying a fixed payload. Each failure returns an ERRO
 * result through Erro with its own code from E0001 to E0006, and success returns a SUCESSO result
 * carrying a ValidadeCertificadoResultado.
 */
using Enterprise.UseCases.CertificadoItau.Contratos;
using Enterprise.Utils;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Enterprise.UseCases.CertificadoItau;

public class ObterValidadeCertificado
{
    /// <summary>
    /// Any exception that escapes _ObterValidade, including anything thrown by the ObterKey,
    /// ObterCrt or ObterPastaCertificados calls that run before the inner try, is turned into a
    /// result by ObterResultadoOperacaoParaExcecao.
    /// </summary>
    public ResultadoOperacao<ValidadeCertificadoResultado> Executar()
    {
        try
        {
            return _ObterValidade();
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<ValidadeCertificadoResultado>.Obter(ex);
        }
    }

    private ResultadoOperacao<ValidadeCertificadoResultado> _ObterValidade()
    {
        var key = ObterCertificadoItau.ObterKey();
        var crt = ObterCertificadoItau.ObterCrt();

        var pasta = ObterCertificadoItau.ObterPastaCertificados();

        // The folder check runs before the content check, so a missing folder reports E0006 even
        // when the key and certificate are also empty.
        if (string.IsNullOrWhiteSpace(pasta) || !Directory.Exists(pasta))
        {
            return Erro("E0006", $"A pasta de certificados não existe ou não foi informada.");
        }

        if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(crt))
        {
            return Erro("E0001", "Certificado ou chave vazios.");
        }

        // From here on, parse and crypto failures, including the exceptions thrown by
        // CriarChaveAPartirDoPEM and ChaveCorresponde, are reported as E0002 with the exception
        // message appended.
        try
        {
            var cert = X509Certificate2.CreateFromPem(crt);
            var keyPrivada = CriarChaveAPartirDoPEM(key);

            // Valida se a chave privada corresponde ao certificado
            if (!ChaveCorresponde(cert, keyPrivada))
            {
                return Erro("E0005", "A chave privada não corresponde ao certificado.");
            }

            var agora = DateTime.UtcNow;
            var validoDe = cert.NotBefore;
            var validoAte = cert.NotAfter;
            // The cast truncates toward zero, so 10.9 days left becomes 10; the value is used only
            // on the success path.
            var dias = (int)(validoAte - agora).TotalDays;

            // The not-yet-valid case is checked before expiry, and both checks are reached only
            // after the key has matched the certificate.
            if (agora < validoDe)
            {
                return Erro("E0003", $"Certificado ainda não é válido. Ele só é válido a partir de {validoDe:dd/MM/yyyy}.");
            }

            if (agora > validoAte)
            {
                return Erro("E0004", $"Certificado expirado em {validoAte:dd/MM/yyyy}.");
            }

            var sucesso = new ValidadeCertificadoResultado
            {
                CertificadoValido = true,
                ValidoDe = validoDe,
                ValidoAte = validoAte,
                DiasRestantes = dias,
                Expirado = false,
                Mensagem = $"Certificado válido até {validoAte:dd/MM/yyyy}."
            };
            return new ResultadoOperacao<ValidadeCertificadoResultado>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = sucesso
            };
        }
        catch (Exception ex)
        {
            return Erro("E0002", "Falha ao validar certificado: " + ex.Message);
        }
    }

    /// <summary>
    /// Builds an ERRO result with a null Resultado, so callers must read the code and message from
    /// ErroSistema.
    /// </summary>
    private static ResultadoOperacao<ValidadeCertificadoResultado> Erro(string codigo, string mensagem)
    {
        return new ResultadoOperacao<ValidadeCertificadoResultado>
        {
            Status = StatusOperacao.ERRO,
            Resultado = null,
            Erro = new ErroSistema
            {
                CodigoErro = codigo,
                Mensagem = mensagem
            }
        };
    }

    /// <summary>
    /// Returns the first algorithm whose ImportFromPem accepts the text, trying RSA before ECDSA.
    /// </summary>
    private AsymmetricAlgorithm CriarChaveAPartirDoPEM(string keyPem)
    {
        if (string.IsNullOrWhiteSpace(keyPem))
            throw new Exception("Conteúdo da chave privada está vazio.");

        keyPem = keyPem.Trim();

        // Only a "BEGIN" substring is required here; the actual PEM label is checked later by
        // ImportFromPem.
        if (!keyPem.Contains("BEGIN"))
            throw new Exception("Chave privada não está em formato PEM (faltando cabeçalho BEGIN).");

        // 1) Tenta RSA
        try
        {
            var rsa = RSA.Create();
            // For a key that is not RSA, this import throws, and the filtered catch below moves on
            // to ECDSA.
            rsa.ImportFromPem(keyPem);
            return rsa;
        }
        catch (Exception ex) when (ex is CryptographicException || ex is ArgumentException)
        {
            // Não é RSA, tenta ECDSA
        }

        // 2) Tenta ECDSA
        try
        {
            var ecdsa = ECDsa.Create();
            ecdsa.ImportFromPem(keyPem);
            return ecdsa;
        }
        catch (CryptographicException)
        {
            // Nenhum funcionou
        }

        throw new Exception("Não foi possível importar a chave privada nos formatos suportados (RSA/ECDSA).");
    }

    /// <summary>
    /// Shows that the key and the certificate belong together by signing a fixed UTF-8 payload with
    /// the private key and verifying it with the certificate's public key, using SHA-256 and, for
    /// RSA, PKCS#1 v1.5 padding.
    /// </summary>
    private bool ChaveCorresponde(X509Certificate2 cert, AsymmetricAlgorithm key)
    {
        byte[] data = Encoding.UTF8.GetBytes("teste-validacao-itau");
        switch (key)
        {
            case RSA rsa:
                {
                    using RSA pub = cert.GetRSAPublicKey();
                    // A null public key means the certificate is not RSA, so the break leads to
                    // the mismatch exception below.
                    if (pub != null)
                    {
                        byte[] sig = rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                        return pub.VerifyData(data, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    }
                    break;
                }
            case ECDsa ec:
                {
                    using ECDsa pub = cert.GetECDsaPublicKey();
                    if (pub != null)
                    {
                        byte[] sig = ec.SignData(data, HashAlgorithmName.SHA256);
                        return pub.VerifyData(data, sig, HashAlgorithmName.SHA256);
                    }
                    break;
                }
        }
        // Reached when the certificate's key algorithm differs from the private key's; because
        // this throws instead of returning false, the caller reports it as E0002, not E0005.
        throw new Exception("Algoritmo da chave não corresponde ao do certificado.");
    }
}
