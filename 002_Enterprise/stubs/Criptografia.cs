// SUBSTITUTO (stand-in): a cifra do produto legado (Criptografia.Criptografar), com que são gravadas a senha
// do usuário (USUARIO.Senha) e a chave de licença do aplicativo (Aplicativo.Chave), não está neste repositório.
// - Senha do usuário (e os demais tipos): cifra de mão única, SHA-256 (hexadecimal maiúsculo) do texto
//   prefixado pelo tipo. Bases gravadas pelo produto legado não conferem com ela.
// - Chave do aplicativo (TipoCriptografia.APLICATIVO): nada é calculado a partir dos dados de licença. Cada
//   chamada devolve um valor aleatório novo (32 bytes), sorteado depois de a chave gravada ser lida, que
//   nenhuma chave gravada (nula, vazia ou qualquer outra) iguala: o login recusa toda chave com
//   "Instalação danificada, verifique o licenciamento.". Nenhuma chave de licença pode ser feita por ele.
using System.Security.Cryptography;
using System.Text;
using Enterprise.DB.Utils;

namespace Enterprise.Utils;

/// <summary>
/// Funções de criptografia usadas no login, no token de usuário e na configuração intercompany.
/// - CriptografarAES / DescriptografarAES: cifra reversível do token de usuário (AESCryptor).
/// - DescriptografarSenhaRenretraIni: senha gravada no formato do Renretra.ini (CriptografiaRenretraIni).
/// - Criptografar: substituto da cifra legada da senha do usuário e da chave de licença (ver o topo do arquivo).
/// </summary>
public static class Criptografia
{
    public static string Criptografar(string texto, Constantes.TipoCriptografia tipo)
    {
        if (tipo == Constantes.TipoCriptografia.APLICATIVO)
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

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
