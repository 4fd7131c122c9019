/*
 * Keeps one token per WhatsApp session as a small JSON file named after the session, in a fixed
 * base directory. Every read, write, check and delete resolves its path through ObterCaminhoToken.
 * TokenExists and TokenComErro both build on LoadToken, and ListarSessoes derives session names
 * from the file names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Enterprise.Utils;

namespace Enterprise.UseCases.MuWhatsapp;

/// <summary>
/// Shape of each token file: a JSON object with a single Token property.
/// </summary>
public class TokenData
{
    public string Token { get; set; }
}

public static class TokenStorageWhatsapp
{
    private static readonly string _tokenFilePath = "/Enterprise/token-storage/";

    /// <summary>
    /// Rejects session names whose full path falls outside the base directory, such as one
    /// containing ../, by throwing ArgumentException. For example, abc maps to
    /// /Enterprise/token-storage/abc.json.
    /// </summary>
    private static string ObterCaminhoToken(string sessao)
    {
        string diretorioBase = Path.GetFullPath(_tokenFilePath);
        string caminho = Path.GetFullPath(_tokenFilePath + sessao + ".json");

        if (!caminho.StartsWith(diretorioBase, StringComparison.Ordinal))
            throw new ArgumentException($"Sessão [{sessao}] inválida.", nameof(sessao));

        return caminho;
    }

    /// <summary>
    /// Returns null when the file is missing or cannot be read or parsed as JSON. An invalid
    /// session name still throws, because path resolution happens before the try block.
    /// </summary>
    public static string LoadToken(string sessao)
    {
        string caminhoTokenArquivo = ObterCaminhoToken(sessao);

        try
        {
            if (File.Exists(caminhoTokenArquivo))
            {
                string json = File.ReadAllText(caminhoTokenArquivo);
                TokenData data = JsonSerializer.Deserialize<TokenData>(json);
                return data?.Token;
            }
        }
        catch
        {
            // Arquivo corrompido
            return null;
        }

        return null;
    }

    /// <summary>
    /// Creates the directory on first use and overwrites any existing token file for the session.
    /// </summary>
    public static void SaveToken(string token, string sessao)
    {
        var tokenData = new TokenData { Token = token };
        string json = JsonSerializer.Serialize(tokenData);

        string caminhoTokenArquivo = ObterCaminhoToken(sessao);
        string diretorio = Path.GetDirectoryName(caminhoTokenArquivo);

        if (!Directory.Exists(diretorio))
            Directory.CreateDirectory(diretorio);

        File.WriteAllText(caminhoTokenArquivo, json);
    }

    /// <summary>
    /// True only when the file exists and its content parses to a non-null Token.
    /// </summary>
    public static bool TokenExists(string sessao)
    {
        string caminhoTokenArquivo = ObterCaminhoToken(sessao);

        if (!File.Exists(caminhoTokenArquivo))
            return false;

        string token = LoadToken(sessao);

        if (token == null)
            return false;

        return true;
    }

    /// <summary>
    /// True when the file exists but yields a null or empty token, which distinguishes an
    /// unreadable file from a missing one.
    /// </summary>
    public static bool TokenComErro(string sessao)
    {
        string token = LoadToken(sessao);
        string caminhoTokenArquivo = ObterCaminhoToken(sessao);

        // Arquivo existe mas não foi possível ler o token (JSON corrompido)
        if (string.IsNullOrEmpty(token) && File.Exists(caminhoTokenArquivo))
            return true;

        return false;
    }


    public static void DeleteToken(string sessao)
    {
        // exibe mensagem
        Console.WriteLine($"Deletando token da sessão: {sessao}");

        string caminhoTokenArquivo = ObterCaminhoToken(sessao);

        if (File.Exists(caminhoTokenArquivo))
        {
            File.Delete(caminhoTokenArquivo);
            // exibe mensagem
            Console.WriteLine($"Token da sessão {sessao} deletado com sucesso.");
        }
    }

    /// <summary>
    /// Returns the file names without extension, in the order Directory.GetFiles gives them. The
    /// result is an empty list when the directory does not exist.
    /// </summary>
    public static List<string> ListarSessoes()
    {
        List<string> sessoesToken = new List<string>();
        if (Directory.Exists(_tokenFilePath))
        {
            string[] arquivos = Directory.GetFiles(_tokenFilePath, "*.json");
            foreach (var arquivo in arquivos)
            {
                string nomeArquivo = Path.GetFileNameWithoutExtension(arquivo);
                // Adiciona o nome do arquivo (sessao) à lista
                sessoesToken.Add(nomeArquivo);
            }
        }
        return sessoesToken;
    }
}
