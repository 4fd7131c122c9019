/*
 * Mutable record that carries one DataPagamento shared by both sides and, for each side, a
 * ContaCaixa Oid, a TipoDeDocumento Oid and a list of entries.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.InterCompany.Contratos;

public record TitulosBaixarContasAPagarEReceberIntercompanyInput
{
    /// <summary>
    /// Not nullable, so if a request omits it, it holds DateTime.MinValue instead of null.
    /// </summary>
    public DateTime DataPagamento { get; set; }

    public int ContaCaixaReceberOid { get; set; }

    public int TipoDeDocumentoReceberOid { get; set; }
    
    /// <summary>
    /// Nothing here creates the lists, so each stays null unless the request supplies it.
    /// </summary>
    public IList<DocumentoBaixarContasAPagarEReceberIntercompanyInput> ContaAReceber { get; set; }
    
    public int ContaCaixaPagarOid { get; set; }

    public int TipoDeDocumentoPagarOid { get; set; }
    
    public IList<DocumentoBaixarContasAPagarEReceberIntercompanyInput> ContaAPagar { get; set; }
}
