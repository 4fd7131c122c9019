using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Enterprise.UseCases.Relatorios.Contratos;
using Enterprise.Utils;

namespace Enterprise.UseCases.Relatorios;

/// <summary>
/// T is not read here. The report code comes from the runtime type of Input.Dataset.
/// </summary>
public class GerarRelatorioJasper<T> where T : Datasets.Lib.Dataset
{
    public record Input
    {
        public Datasets.Lib.Dataset? Dataset { get; set; }

        public Ambiente Ambiente { get; set; }

        public ParametrosOpcionaisParaTestes_? ParametrosOpcionaisParaTestes { get; set; }

        public record ParametrosOpcionaisParaTestes_
        {
            public string? JasperGenPath { get; set; }
            public string? DiretorioComArquivosJrxml { get; set; }
        }
        
        /// <summary>
        /// Diretório completo onde os modelos (.jrxml) estão localizados
        /// </summary>
        public string? DiretorioDosModelos { get; set; }

        /// <summary>
        /// Pasta base onde as pastas de trabalho temporárias serão criadas
        /// </summary>
        public string? PastaDeTrabalho { get; set; }
    }
    
    public record Output
    {
        public string GUIDRelatorio { get; set; }

        /// <summary>
        /// Tamanho em bytes do arquivo de dados XML/JSON gerado para este relatório
        /// </summary>
        public int tamanhoArquivoDadosEmBytes { get; set; }
    }

    /// <summary>
    /// Gera o nome do arquivo a partir da descrição, sem acentos e em CamelCase
    /// </summary>
    public static string GerarNomeArquivoValido(Input input, string codigoRelatorio) {
        // Fixed index folder, used only when DiretorioDosModelos is blank. In that case the file
        // must exist, or ReadLines throws.
        var diretorioDosArquivosJrxml = (input.Ambiente == Ambiente.CONTAINER_LINUX) ? "/Relatorios/Indice/" : @"C:\TrabalhoWeb\enterprise\Relatorios\Indice\";
        var caminhoCompletoJrxml = diretorioDosArquivosJrxml + codigoRelatorio;

        if (!String.IsNullOrWhiteSpace(input.DiretorioDosModelos)) {
            // The trailing separator is trimmed so GetDirectoryName returns the parent. Example:
            // "/x/Jasper/" gives "/x", so the index folder is "/x/Indice".
            var diretorioIndices = Path.Combine(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(Path.GetFullPath(input.DiretorioDosModelos))) ?? string.Empty, "Indice");
            caminhoCompletoJrxml = Path.Combine(diretorioIndices, codigoRelatorio);
            
            if (!File.Exists(caminhoCompletoJrxml))
            {
                // A missing index file is not an error here. The report code itself becomes the
                // output file name.
                return codigoRelatorio;
            }
        }

        var primeiraLinhaDoArquivo = File.ReadLines(caminhoCompletoJrxml).First();
    
        // The first line must contain " - ". The text after the first separator is the
        // description.
        var partes = primeiraLinhaDoArquivo.Split(new[] { " - " }, StringSplitOptions.None);

        var descricao = partes[1];
        
        var descricaoSemAcentos = Utils.RemoverAcentos(descricao);
        
        // Remove caracteres especiais do nome do arquivo:
        var descricaoSemCaracteresEspeciais = Regex.Replace(descricaoSemAcentos, @"[^a-zA-Z0-9 ]", "");

        // RemoveEmptyEntries guarantees every word has at least one char, so palavra[0] below
        // cannot fail.
        var palavras = descricaoSemCaracteresEspeciais.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
    
        var resultado = new StringBuilder();

        foreach (var palavra in palavras) {
            // Example: "Relação de Clientes" becomes "RelacaoDeClientes".
            resultado.Append(char.ToUpper(palavra[0]) + palavra[1..].ToLower());
        }

        return resultado.ToString();
    }

    /// <summary>
    /// Cria a pasta de trabalho temporária do relatório, copia para ela os modelos (.jrxml) e grava o arquivo de dados,
    /// o código do relatório e o nome do arquivo a ser gerado.
    /// Retorna o tamanho do arquivo de dados em bytes.
    /// </summary>
    private int PrepararDiretorioTemporario(Input input, FormatoDeEntrada formatoDeEntrada, string diretorioDoRelatorio, string codigoRelatorio)
    {
        //Cria a pastaDeTrabalho temporária onde o relatório será gerado:
        Directory.CreateDirectory(diretorioDoRelatorio);

        // The folder is resolved in the same order as in @_. Both places must change together.
        var diretorioDosArquivosJrxml = !String.IsNullOrWhiteSpace(input.DiretorioDosModelos) ? input.DiretorioDosModelos : (input.Ambiente == Ambiente.CONTAINER_LINUX) ? "/Relatorios/Jasper" : input.ParametrosOpcionaisParaTestes?.DiretorioComArquivosJrxml!;

        // Copia o .jrxml para o diretório temporário
        var arquivosJrxml = Directory.GetFiles(diretorioDosArquivosJrxml, $"{codigoRelatorio}*.jrxml"); //Isso vai copiar todos os relatórios que tem o código do relatório, mesmo os 'filhos' dos códigos. Ex: copiar o 060 e o 060.1

        foreach (var arquivoJrxml in arquivosJrxml) {
            var nomeArquivo = Path.GetFileName(arquivoJrxml);
            var caminhoDestinoJrxml = Path.Combine(diretorioDoRelatorio, nomeArquivo);
            
            // Overwrite is allowed so that a re-run into the same folder does not throw.
            File.Copy(arquivoJrxml, caminhoDestinoJrxml, true);
        }

        //Cria o arquivo de dados contendo o resultado da sua busca no bando no diretório temporário:
        var nomeDoArquivoDeDados = formatoDeEntrada == FormatoDeEntrada.XML ? "dados.xml" : "dados.json";
        // Plain concatenation relies on diretorioDoRelatorio ending with a separator.
        // ObterPastaDeTrabalho and @_ guarantee this.
        var arquivoDadosTemporario = diretorioDoRelatorio + nomeDoArquivoDeDados;

        var dadosConvertidos = formatoDeEntrada == FormatoDeEntrada.XML ? 
            input.Dataset!.ToXml() : 
            input.Dataset!.ToJson();
        
        var retorno = dadosConvertidos
            .Pipe(dados =>
            {
                File.WriteAllText(arquivoDadosTemporario, dados);
                return $"\"{arquivoDadosTemporario}\"";
            }
        );
        
        var nomeDoArquivoGerado = GerarNomeArquivoValido(input, codigoRelatorio);

        // These two files, plus dados and at least one .jrxml, are what RelatorioExiste counts.
        File.WriteAllText(diretorioDoRelatorio + "codigo", codigoRelatorio);
        File.WriteAllText(diretorioDoRelatorio + "nomeArquivo", nomeDoArquivoGerado);
        
        // The size is read back from disk, so it counts encoded bytes. Accented text can make it
        // larger than the character count.
        return File.ReadAllBytes(arquivoDadosTemporario).Length;
    }

    private static string ObterPastaDeTrabalho(Input input) {
        if (!string.IsNullOrWhiteSpace(input.PastaDeTrabalho)) {
            
            if (!Path.EndsInDirectorySeparator(input.PastaDeTrabalho)) { 
                // A trailing separator is appended because callers build paths with string
                // concatenation, not Path.Combine.
                return $"{input.PastaDeTrabalho}{Path.DirectorySeparatorChar}";
            }
            else {
                return input.PastaDeTrabalho;
            }
        }
        
        return Path.GetTempPath(); //Uma forma de saber se o relatório foi executado ou não é procurar por uma pasta de trabalho qualquer na pasta temporária de windows 
    }

    /// <summary>
    /// Gera uma pasta de trabalho temporária com os modelos e os dados do relatório.
    /// O Relatório será posteriormente gerado nessa pasta.
    /// </summary>
    public ResultadoOperacao<Output> @_(Input input)
    {
        // Created before the try so it names the R_{guid} folder and is returned as GUIDRelatorio.
        var guidRelatorio = Guid.NewGuid().ToString();
        var log = new Logging.Log("GerarRelatorioJasper", null, false, false);

        try
        {
            var codigoRelatorio = input.Dataset!.GetType()
                .Pipe(type => 
                    Attribute.GetCustomAttribute(type, typeof(Datasets.Lib.RelatorioAttribute)) as Datasets.Lib.RelatorioAttribute
                )
                .Pipe(relatorioAttribute => relatorioAttribute?.Codigo);
            
            // The code is null when the dataset type has no RelatorioAttribute.
            if (String.IsNullOrEmpty(codigoRelatorio)) {
                return ResultadoOperacao<Output>.Falha(new ErroSistema{Mensagem = "O dataset não possui código definido."});
            }

            string path;
            
            // Resolution order: explicit models folder, then the container path, then the test
            // folder. It must match PrepararDiretorioTemporario.
            if (!String.IsNullOrWhiteSpace(input.DiretorioDosModelos)) {
                path = Path.Combine(input.DiretorioDosModelos, codigoRelatorio + ".jrxml");
            }
            else if (input.Ambiente == Ambiente.CONTAINER_LINUX)
                path = "/Relatorios/Jasper/" + codigoRelatorio + ".jrxml";
            else
            {
                path = Path.Combine(input.ParametrosOpcionaisParaTestes?.DiretorioComArquivosJrxml!, codigoRelatorio + ".jrxml");
            }

            if (!File.Exists(path)) {
                return ResultadoOperacao<Output>.Falha(new ErroSistema{Mensagem = $"Relatório {Path.GetFileName(path)} não encontrado."});
            }
            
            // The main .jrxml decides between XML and JSON for the data file.
            var formatoDeEntradaDoRelatorio = Utils.ObterFormatoDeEntrada(path);
            
            // Example: "/tmp/" and guid "abc" give "/tmp/R_abc/".
            var diretorioDoRelatorio = $"{ObterPastaDeTrabalho(input)}R_{guidRelatorio}{Path.DirectorySeparatorChar}";
            
            var tamanhoArquivoDadosEmBytes = PrepararDiretorioTemporario(input, formatoDeEntradaDoRelatorio, diretorioDoRelatorio, codigoRelatorio);

            return ResultadoOperacao<Output>.Sucesso(
                new Output
                {
                    GUIDRelatorio = guidRelatorio, tamanhoArquivoDadosEmBytes = tamanhoArquivoDadosEmBytes
                }
            );
        }
        catch (Exception e) {
            // Any exception becomes a failed result. A partly written work folder is left on disk.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
        }
    }
}
