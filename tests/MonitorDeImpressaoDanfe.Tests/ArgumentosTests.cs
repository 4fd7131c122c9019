/*
 * Checks that parsing sets the recognized flags and takes the ini path from the --config=value
 * form, and that an unknown flag becomes exactly one collected error instead of an exception.
 */
using DradeLia.Wpf.Infra;

namespace MonitorDeImpressaoDanfe.Tests;

public class ArgumentosTests
{
    [Fact]
    public void ReconheceAsFlagsDoMonitorERecusaADesconhecida()
    {
        var argumentos = Argumentos.Analisar(new[] { "--ciclo-unico", "--servicos-falsos", "--config=/tmp/mu.ini", "--inexistente" });

        Assert.True(argumentos.CicloUnico);
        Assert.True(argumentos.ServicosFalsos);
        Assert.False(argumentos.SemJanela);
        Assert.Equal("/tmp/mu.ini", argumentos.CaminhoDoIni);
        Assert.Single(argumentos.Erros);
    }
}
