using System.Security.Cryptography;
using System.Text;
using Enterprise.DB.Utils;

namespace Enterprise.Utils;

/// <summary>
/// Funções de criptografia usadas no login, no token de usuário e na configuração intercompany.
/// - CriptografarAES / DescriptografarAES: cifra reversível do token de usuário (AESCryptor).
/// - DescriptografarSenhaRenretraIni: senha gravada no formato do Renretra.ini (CriptografiaRenretraIni).
/// - Criptografar: cifra de mão única com que são comparadas a senha do usuário (USUARIO.Senha) e a
///   chave de licença do aplicativo (Aplicativo.Chave).
///   ATENÇÃO: o algoritmo do produto legado que grava essas colunas não está neste repositório; aqui é
///   um SHA-256 (hexadecimal maiúsculo) do texto prefixado pelo tipo. Bases gravadas pelo produto legado
///   não conferem com ele.
/// </summary>
public static class Criptografia
{
    public static string Criptografar(string texto, Constantes.TipoCriptografia tipo)
    {
        if (texto is null)
            return null;

        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes($"{tipo}:{texto}"));
        return Convert.ToHexString(bytes);
    }

    public static string CriptografarAES(string texto, string chave)
    {
        return AESCryptor.Encrypt(texto, chave);
    }

    public static string DescriptografarAES(string textoCriptografado, string chave)
    {
        return AESCryptor.Decrypt(textoCriptografado, chave);
    }

    public static string DescriptografarSenhaRenretraIni(string senhaCriptografada)
    {
        if (string.IsNullOrEmpty(senhaCriptografada))
            return senhaCriptografada;

        return CriptografiaRenretraIni.Descriptografar(senhaCriptografada);
    }
}
