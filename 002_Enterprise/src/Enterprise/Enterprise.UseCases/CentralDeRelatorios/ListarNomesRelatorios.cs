using Enterprise.Models;
using Enterprise.UseCases.Erros;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.AspNetCore.Http;

namespace Enterprise.UseCases.CentralDeRelatorios;

/// <summary>
/// Lists report names from the index directory. There is one entry per file: the key is the file
/// name without its extension, and the value is the file's text with line breaks removed.
/// </summary>
public class ListarNomesRelatorios
{
    public ResultadoOperacao<NomesRelatoriosOutput> Executar()
    {
        try
        {
            var ambiente = Enterprise.Utils.ObterAmbienteDeExecucao._();
            // Linux containers read from the root path. Every other environment uses the fixed
            // Windows path.
            var diretorio = ambiente == Ambiente.CONTAINER_LINUX ?
                Path.Combine("/", "Relatorios", "Indice") :
                Path.Combine("C:", "TrabalhoWeb", "enterprise", "Relatorios", "Indice"); // Caminho para o diretório dos arquivos


            Console.WriteLine(diretorio);
            // A missing directory throws here and comes back as an error result. An empty
            // directory gives an empty list with SUCCESS.
            var arquivos = Directory.GetFiles(diretorio); // Obtém todos os arquivos no diretório
            var dicionarioRelatorios = new Dictionary<string, string>();

            // Files that share a name but differ in extension map to one key, and the one read
            // later overwrites the earlier.
            foreach (var caminhoArquivo in arquivos)
            {
                // Obtém a chave do relatório (nome do arquivo sem a extensão)
                string chaveRelatorio = Path.GetFileNameWithoutExtension(caminhoArquivo);

                // Lê o conteúdo do arquivo e remove "\r" e "\n"
                string conteudoArquivo = File.ReadAllText(caminhoArquivo).Replace("\r", "").Replace("\n", "");

                // Adiciona ao dicionário
                dicionarioRelatorios[chaveRelatorio] = conteudoArquivo;
            }



            // Ordena os relatórios pela chave, sem considerar maiúsculas e minúsculas



            var relatoriosOrdenados = dicionarioRelatorios.OrderBy(r => r.Key, StringComparer.OrdinalIgnoreCase)
                                               .ToDictionary(r => r.Key, r => r.Value);

            // The sorted order survives only through the insertion order of the rebuilt
            // dictionary. Keys that differ only in case stay separate entries.
            var output = new NomesRelatoriosOutput
            {
                Relatorios = relatoriosOrdenados
            };

            var resultado = new ResultadoOperacao<NomesRelatoriosOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = output,
                Erro = null
            };

            return resultado;
        }
        catch (Exception e)
        {
            return Utils.ObterResultadoOperacaoParaExcecao<NomesRelatoriosOutput>.Obter(e);
        }
    }

    public record NomesRelatoriosOutput
    {
        public Dictionary<string, string> Relatorios { get; set; } = new();
    }
}
