using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Utils;

namespace Enterprise.UseCases.MuWhatsapp;

/// <summary>
/// Constantes da integração com a MuWhatsapp Api: endereço da API e tipos de sessão.
/// </summary>
public static class ConstantesMuWhatsapp
{
    /// <summary>
    /// Endereço base da MuWhatsapp Api, das variáveis MU_WHATSAPP_API_HOST e MU_WHATSAPP_API_PORT.
    /// </summary>
    public static string GetUrlApiMuWhatsapp()
    {
        var host = (Env.Obter("MU_WHATSAPP_API_HOST") ?? string.Empty).Trim().TrimEnd('/');
        var porta = (Env.Obter("MU_WHATSAPP_API_PORT") ?? string.Empty).Trim();

        if (!host.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !host.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            host = "http://" + host;

        return string.IsNullOrEmpty(porta) ? host : $"{host}:{porta}";
    }

    /// <summary>
    /// Tipos de sessão do WhatsApp (ver ObterSessaoWhatsapp).
    /// </summary>
    public static class Tipos
    {
        public const string SESSAOPADRAO = "SESSAOPADRAO";
        public const string VENDEDOR = "VENDEDOR";
        public const string FILIAL = "FILIAL";

        public static List<string> Listar() => new List<string> { SESSAOPADRAO, VENDEDOR, FILIAL };

        public static bool validarTipo(string tipo) => tipo != null && Listar().Contains(tipo);
    }
}

/// <summary>
/// Deriva o tipo e o código a partir do nome da sessão gerado por ObterSessaoWhatsapp
/// ("SessaoPadrao", "Vendedor_{codigo}", "Filial_{codigo}").
/// </summary>
public static class DerivarSessaoWhatsapp
{
    public static string? ObterTipo(string? sessao)
    {
        if (string.IsNullOrWhiteSpace(sessao))
            return null;

        if (string.Equals(sessao, "SessaoPadrao", StringComparison.OrdinalIgnoreCase))
            return ConstantesMuWhatsapp.Tipos.SESSAOPADRAO;

        if (sessao.StartsWith("Vendedor_", StringComparison.OrdinalIgnoreCase))
            return ConstantesMuWhatsapp.Tipos.VENDEDOR;

        if (sessao.StartsWith("Filial_", StringComparison.OrdinalIgnoreCase))
            return ConstantesMuWhatsapp.Tipos.FILIAL;

        return null;
    }

    public static string? ObterCodigo(string? sessao)
    {
        var tipo = ObterTipo(sessao);
        if (tipo == null || tipo == ConstantesMuWhatsapp.Tipos.SESSAOPADRAO)
            return null;

        return sessao!.Substring(sessao.IndexOf('_') + 1);
    }
}
