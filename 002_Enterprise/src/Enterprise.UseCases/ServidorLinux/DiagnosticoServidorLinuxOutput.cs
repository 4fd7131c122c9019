namespace Enterprise.UseCases.ServidorLinux;

/// <summary>
/// Snapshot do ambiente Linux onde o Enterprise esta executando.
/// Usado para diagnostico operacional, capacidade de infraestrutura e telemetria minima do servidor.
/// </summary>
public class DiagnosticoServidorLinuxOutput
{
    public DateTime coletadoEm { get; set; }
    public string? hostname { get; set; }
    public DiagnosticoVmOutput? vm { get; set; }
}

public class DiagnosticoVmOutput
{
    /// <summary>
    /// Whole megabytes held in long; used memory is total minus available, e.g. 8192 - 2048 = 6144
    /// MB.
    /// </summary>
    public long memoriaTotalMb { get; set; }
    public long memoriaDisponivelMb { get; set; }
    public long swapTotalMb { get; set; }
    public long swapEmUsoMb { get; set; }
}
