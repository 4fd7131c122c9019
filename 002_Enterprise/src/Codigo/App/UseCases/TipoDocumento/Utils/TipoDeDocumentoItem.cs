namespace Enterprise.UseCases.TipoDocumento.Utils
{
  /// <summary>
  /// Tipo de documento (ou administradora de cartões/financeira) listado nas consultas de tipos de documento.
  /// </summary>
  public record TipoDeDocumentoItem
  {
    public int Oid { get; set; }

    /// <summary>Classe (categoria) do item.</summary>
    public int? CategoriaOid { get; set; }

    /// <summary>Tipo (categoria superior): cheque à vista, recibo, a pagar por obrigação, administradora...</summary>
    public int TipoOid { get; set; }

    public string Nome { get; set; }
  }
}
