/*
 * Turns a hexadecimal error code into the text of a message stored on disk. The code picks a file
 * inside a folder named for its 256-code block, under a base folder chosen by the execution
 * environment. Lines starting with "#" are dropped, the rest are joined with no separator, and
 * "%word" tokens are replaced from the optional dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Enterprise.Utils;

namespace Enterprise.UseCases.Erros;

public class ObterMensagemErro
{
    public string Executar(string codigoErro)
    {
        return Executar(codigoErro, null);
    }

    public string Executar(string codigoErro, Dictionary<string, string> parametros)
    {
        var mensagemErro = File.ReadAllLines(_ObterEnderecoArquivoErro(codigoErro))
                                .Where(line => line.StartsWith("#") == false)
                                .Aggregate("", (acc, cur) => acc + cur);

        return _Interpolar(mensagemErro, parametros);
    }

    public string _ObterEnderecoArquivoErro(string codigoErro)
    {
        string hex = codigoErro.StartsWith("E") ? codigoErro.Substring(1) : codigoErro;

        // The code is read as hex after an optional leading "E"; non-hex text makes Convert throw.
        int num = Convert.ToInt32(hex, 16);

        // Calcula blocos inferior e superior
        const int tamanhoBloco = 256;
        // Example "E1A3": 419/256 is 1, so the lower bound is 256 ("0100") and the upper is 511
        // ("01FF"), giving folder "E0100-E01FF".
        int blocoInferior = (int)Math.Truncate((double)(num / tamanhoBloco)) * tamanhoBloco;
        int blocoSuperior = (int)Math.Truncate((double)((num + tamanhoBloco) / tamanhoBloco)) * tamanhoBloco - 1;

        string faixa1 = $"{blocoInferior:X4}";
        string faixa2 = $"{blocoSuperior:X4}";

        Func<string> BuscarCaminhoValido = () =>
        {
            List<string> caminhos = new List<string>(){
                @"C:\TrabalhoWeb\Enterprise\Erros",
                @"C:\Trabalho\elvotix\dlls-enterprise\Erros",
                Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Erros")
            };

            foreach (var caminho in caminhos)
            {
                if (Directory.Exists(caminho))
                {
                    return caminho;
                }
            }

            return null;
        };

        var ambiente = ObterAmbienteDeExecucao._();

        // Only the DLL environment searches the candidate folders in order; all others use the
        // fixed root.
        string caminhoBase = ambiente switch
        {
            Ambiente.DLL => BuscarCaminhoValido(),
            _ => @"/Enterprise/Erros"
        };

        return $"{caminhoBase}/E{faixa1}-E{faixa2}/{codigoErro}";
    }

    public string _Interpolar(string textoErro, Dictionary<string, string> parametros)
    {
        if (parametros != null)
        {
            // Keys must include the leading "%", such as "%campo"; a token with no matching key
            // makes the dictionary indexer throw.
            var textoSubstituido = _ObterParametrosDoTexto(textoErro).Aggregate(textoErro, (textoSubstituido, parametroAtual) => textoSubstituido.Replace(parametroAtual, parametros[parametroAtual]));

            return textoSubstituido;
        }

        return textoErro;

    }

    public string[] _ObterParametrosDoTexto(string textoErro)
    {
        return new Regex(@"%\b[a-zA-Z]*\b").Matches(textoErro).Select(m => m.Value).ToArray();
    }
}
