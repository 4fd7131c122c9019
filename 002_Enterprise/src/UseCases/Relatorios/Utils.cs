using System.Text;
using System.Xml.Linq;

namespace Enterprise.UseCases.Relatorios;

public static class Utils
{
    public static bool RelatorioExiste(string guid, string? pastaDeTrabalho = null)
    {
        // Adiciona o prefixo da pasta temporária
        var diretorioDoRelatorio = Path.Combine(String.IsNullOrWhiteSpace(pastaDeTrabalho) ? Path.GetTempPath() : pastaDeTrabalho, $"R_{guid}");

        if (!Directory.Exists(diretorioDoRelatorio))
            return false;

        // Verificar se todos os arquivos necessários existem
        var arquivos = Directory.GetFiles(diretorioDoRelatorio);

        // Verifica se há ao menos três arquivos e se algum deles é um .jrxml
        return arquivos.Length >= 3 && Directory.GetFiles(diretorioDoRelatorio, "*.jrxml").Any();
    }
	
    public static FormatoDeEntrada ObterFormatoDeEntrada(string arquivoJrxml)
    {
        var doc = XDocument.Load(arquivoJrxml);

        // Veja se o arquivo possui namespace
        XNamespace ns = doc.Root?.GetDefaultNamespace() ?? XNamespace.None;

        // Encontra o elemento <queryString>
        var queryStringElement = doc.Descendants(ns + "queryString").FirstOrDefault();

        if (queryStringElement == null)
        {
            throw new Exception("Elemento <queryString> não encontrado no arquivo JRXML.");
        }

        // Obtém o atributo 'language'
        var languageAttr = queryStringElement.Attribute("language");
        
        if (languageAttr == null)
        {
            throw new Exception("Atributo 'language' não encontrado no elemento <queryString>.");
        }

        // Matching is case-insensitive and by substring. "xPath" gives XML, and "json" gives JSON.
        // xpath is checked first.
        string language = languageAttr.Value.Trim().ToLower();

        // Verifica se contém xPath ou json
        if (language.Contains("xpath"))
        {
            return FormatoDeEntrada.XML;
        }
        else if (language.Contains("json"))
        {
            return FormatoDeEntrada.JSON;
        }
        else
        {
            throw new Exception("Formato de entrada desconhecido. Verifique o atributo 'language' do elemento <queryString>.");
        }
    }

    //Auxiliar do GerarNomeArquivoValido
    public static string RemoverAcentos(string texto)
    {
        // FormD splits "ç" into "c" plus a combining mark. Dropping NonSpacingMark chars leaves
        // "c", so "Relação" becomes "Relacao".
        var textoNormalizado = texto.Normalize(NormalizationForm.FormD);
        var resultado = new StringBuilder();

        foreach (var c in textoNormalizado)
        {
            var categoriaUnicode = char.GetUnicodeCategory(c);
            
            if (categoriaUnicode != System.Globalization.UnicodeCategory.NonSpacingMark) {
                resultado.Append(c);
            }
        }

        return resultado.ToString().Normalize(NormalizationForm.FormC);
    }
}
