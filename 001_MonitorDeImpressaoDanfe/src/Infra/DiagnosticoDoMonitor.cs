/*
 * Builds the support sheet in two steps: Coletar reads the process environment, the loaded
 * configuration and the application folders into label/value pairs, and Montar turns those pairs
 * into text. The order in which Coletar adds items is the order shown and copied, grouped as
 * program and machine, configuration, then folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using DradeLia.Wpf.Configuracao;

namespace DradeLia.Wpf.Infra
{
    /// <summary>Os dados da ficha técnica de suporte, como pares rótulo/valor na ordem de exibição.</summary>
    public sealed record DadosDoDiagnostico(IReadOnlyList<KeyValuePair<string, string>> Itens);

    /// <summary>
    /// A ficha técnica que a janela "Sobre" mostra e copia: versão, estação, configuração em uso
    /// e as pastas do aplicativo.
    /// </summary>
    public static class DiagnosticoDoMonitor
    {
        public static DadosDoDiagnostico Coletar(string caminhoDoIni, ConfiguracaoDoMonitor configuracao, PastasDoAplicativo pastas)
        {
            var itens = new List<KeyValuePair<string, string>>();
            // Turns null into an empty string so every item has a value; Environment.ProcessPath,
            // for one, can be null.
            void Adicionar(string rotulo, string? valor) => itens.Add(new(rotulo, valor ?? ""));

            Adicionar("Aplicativo", Mensagens.NomeDoMonitor);
            Adicionar("Versão", VersaoDoAplicativo.Atual);
            Adicionar("Sessão", NomeDaSessao.Montar(VersaoDoAplicativo.Atual));
            Adicionar("Executável", Environment.ProcessPath);
            Adicionar("Estação", Environment.MachineName);
            Adicionar("Usuário do Windows", Environment.UserName);
            Adicionar("Sistema operacional", RuntimeInformation.OSDescription);
            Adicionar(".NET", RuntimeInformation.FrameworkDescription);
            // Local time, day first, taken when the data is collected and not when the text is
            // copied.
            Adicionar("Data/hora", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));

            // The path is shown even when the file is absent, with a suffix, so support sees which
            // path was looked for.
            Adicionar("Arquivo de configuração", caminhoDoIni + (File.Exists(caminhoDoIni) ? "" : " (não encontrado)"));
            // Two-digit padding: monitor 3 shows as 03.
            Adicionar("Monitor", configuracao.IndiceDoMonitor.ToString("00"));
            // Joined with commas and no spaces; no filiais gives an empty value.
            Adicionar("Filiais", string.Join(",", configuracao.Filiais));
            // Uses the same S/N form that EscritorMuConfigNfe writes to the ini.
            Adicionar("Vários monitores", configuracao.VariosMonitores ? "S" : "N");
            // The range as typed in the configuration, not the parsed DigitosNumOrd.
            Adicionar("Faixa de NumOrd", configuracao.Dados.FaixaNumOrd);
            Adicionar("Impressora do DANFE", configuracao.ImpressoraPadrao);
            Adicionar("Impressora paisagem", configuracao.ImpressoraPadraoPaisagem);
            Adicionar("Número de vias", configuracao.NumeroDeVias.ToString());
            Adicionar("Usuário (OID)", configuracao.UsuarioOid.ToString());
            Adicionar("Logotipo do DANFE", configuracao.CaminhoDaLogoDoDanfe);
            // Both retention values share one item: 7 and 30 show as 7/30 dia(s).
            Adicionar("Retenção (temporários/logs)", $"{configuracao.DiasDeRetencaoDosTemporarios}/{configuracao.DiasDeRetencaoDosLogs} dia(s)");

            Adicionar("Pasta gravável", pastas.RaizGravavel);
            Adicionar("Logs", pastas.Logs);
            Adicionar("PDFs temporários", pastas.PdfsTemporarios);
            Adicionar("Trabalho dos relatórios", pastas.TrabalhoDosRelatorios);
            // Both folders carry a suffix when they are missing, since neither is created here.
            Adicionar("Modelos Jasper", pastas.ModelosJasper + (Directory.Exists(pastas.ModelosJasper) ? "" : " (não encontrada)"));
            Adicionar("Embarcados", pastas.Embarcados + (Directory.Exists(pastas.Embarcados) ? "" : " (não encontrada)"));

            return new DadosDoDiagnostico(itens);
        }

        /// <summary>O texto da ficha: uma linha "Rótulo: valor" por item.</summary>
        public static string Montar(DadosDoDiagnostico dados)
        {
            var texto = new StringBuilder();
            foreach (var (rotulo, valor) in dados.Itens)
            {
                // AppendLine ends each item with Environment.NewLine.
                texto.Append(rotulo).Append(": ").AppendLine(valor);
            }
            // TrimEnd drops the last line break, so the copied text does not end in a blank line;
            // no items gives an empty string.
            return texto.ToString().TrimEnd();
        }
    }
}
