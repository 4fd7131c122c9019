using System;
using System.IO;

namespace DradeLia.Wpf.Infra
{
    /// <summary>
    /// Onde o aplicativo lê e onde ele escreve.
    ///
    /// Tudo o que é gravado fica abaixo da raiz gravável, na pasta de dados locais do
    /// usuário; a pasta do executável serve só para ler os arquivos que vêm junto dele.
    /// </summary>
    public sealed class PastasDoAplicativo
    {
        /// <summary>
        /// Both paths are stored as given. The folders derived from them are only combined here,
        /// never created.
        /// </summary>
        public PastasDoAplicativo(string raizGravavel, string pastaDoExecutavel)
        {
            RaizGravavel = raizGravavel;
            PastaDoExecutavel = pastaDoExecutavel;
        }

        /// <summary>A resolução usada na instalação.</summary>
        public static PastasDoAplicativo Padrao() => new(
            raizGravavel: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                       "MonitorDeImpressaoDanfe"),
            pastaDoExecutavel: AppContext.BaseDirectory);

        /// <summary>Onde o .exe mora: só para LER os arquivos empacotados junto dele.</summary>
        public string PastaDoExecutavel { get; }

        /// <summary>A única pasta onde o aplicativo escreve.</summary>
        public string RaizGravavel { get; }

        /// <summary>Arquivos de log.</summary>
        public string Logs => Path.Combine(RaizGravavel, "Logs");

        /// <summary>Pasta de trabalho dos relatórios.</summary>
        public string TrabalhoDosRelatorios => Path.Combine(RaizGravavel, "trabalho");

        /// <summary>Pasta gravável do Java.</summary>
        public string DiretorioDoJava => Path.Combine(RaizGravavel, "java");

        /// <summary>PDFs temporários.</summary>
        public string PdfsTemporarios => Path.Combine(RaizGravavel, "pdf");

        /// <summary>Onde moram os relatórios do JasperReports, vindos junto do programa, só leitura.</summary>
        public string ModelosJasper => Path.Combine(PastaDoExecutavel, "Relatorios", "Jasper");

        /// <summary>Arquivos embarcados junto do executável, só leitura.</summary>
        public string Embarcados => Path.Combine(PastaDoExecutavel, "Embarcados");
    }
}
