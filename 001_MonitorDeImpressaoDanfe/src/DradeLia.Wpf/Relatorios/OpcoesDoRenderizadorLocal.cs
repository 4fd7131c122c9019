using System.IO;
using DradeLia.Wpf.Infra;

namespace DradeLia.Wpf.Relatorios;

/// <summary>
/// Onde estão o Java embarcado e o jar do renderizador JasperReports, e as pastas que ele usa.
/// O Java e o jar vêm junto do executável, na pasta <c>Embarcados</c>; os modelos .jrxml em
/// <c>Relatorios\Jasper</c>; tudo o que o renderizador grava fica na pasta gravável.
/// </summary>
public sealed record OpcoesDoRenderizadorLocal(
    string CaminhoDoJava,
    string CaminhoDoJar,
    string DiretorioDosModelos,
    string PastaDeTrabalho,
    string DiretorioDoJava)
{
    /// <summary>Tempo máximo de uma renderização.</summary>
    public TimeSpan TempoLimite { get; init; } = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Procura em <c>Embarcados</c> o java (<c>jre\bin\java.exe</c>, ou <c>java</c> fora do
    /// Windows) e o primeiro <c>*.jar</c>. <c>null</c> quando algum dos dois falta.
    /// </summary>
    public static OpcoesDoRenderizadorLocal? Descobrir(PastasDoAplicativo pastas)
    {
        try
        {
            if (!Directory.Exists(pastas.Embarcados))
                return null;

            var java = new[] { "java.exe", "java" }
                .SelectMany(nome => new[]
                {
                    Path.Combine(pastas.Embarcados, "jre", "bin", nome),
                    Path.Combine(pastas.Embarcados, "java", "bin", nome),
                    Path.Combine(pastas.Embarcados, "bin", nome),
                })
                .FirstOrDefault(File.Exists);

            var jar = Directory.EnumerateFiles(pastas.Embarcados, "*.jar", SearchOption.TopDirectoryOnly)
                .OrderBy(caminho => caminho, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();

            if (java is null || jar is null)
                return null;

            return new OpcoesDoRenderizadorLocal(java, jar, pastas.ModelosJasper, pastas.TrabalhoDosRelatorios, pastas.DiretorioDoJava);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
