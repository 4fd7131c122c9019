namespace Enterprise.UseCases.CaracteristicaVolume.Contratos {
  /// <summary>
  /// Input for creating or updating a CaracteristicaVolume row. As a record, two inputs with equal
  /// field values compare equal.
  /// </summary>
  public record CadastrarAtualizarCaracteristicaVolumeInput
  {
    /// <summary>
    /// Campo "NumeroCarga" da tabela "CaracteristicaVolume"
    /// </summary>
    public int NumeroCarga { get; set;}

    /// <summary>
    /// Campo "QuantidadeVolume" da tabela "CaracteristicaVolume"
    /// </summary>
    public decimal QuantidadeVolume { get; set;}

    /// <summary>
    /// Campo "PesoLiquido" da tabela "CaracteristicaVolume"
    /// </summary>
    public decimal PesoLiquido { get; set;}

    /// <summary>
    /// Campo "PesoBruto" da tabela "CaracteristicaVolume"
    /// </summary>
    public decimal PesoBruto { get; set;}
    public string TipoVolume { get; set;}
  }
}
