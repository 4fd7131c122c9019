/*
 * Carries the data of one obra back to callers as a flat set of settable properties, filled by the
 * converter from the entity, its relationship collections and two lookups; related items appear
 * only as ids, codes or small grouping objects.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.Obra.Contratos;

/// <summary>
/// As a record it gets value equality, but the list properties compare by reference, so two outputs
/// holding equal contents in separate lists are not equal.
/// </summary>
public record ObraOutput
{
    public int Id { get; set; }
    public string Apelido { get; set; }
    public string CodigoVendedor { get; set; }
    public string NomeVendedor { get; set; }
    public DateTime DataCriacao { get; set; }
    public int? OidProprietario { get; set; }
    public string NomeProprietario { get; set; }
    public string CpfCnpjProprietario { get; set; }
    public int? OidEnderecoEntregaProprietario { get; set; }
    public string Rota { get; set; }
    public int? IdTipoImovel { get; set; }
    public int? OidCrmObra { get; set; }
    public string CodigoVendedorVinculado { get; set; }
    public decimal PrevisaoCusto { get; set; }
    public decimal AreaTerreno { get; set; }
    public decimal AreaConstruida { get; set; }
    public decimal AreaReformada { get; set; }
    public string Observacao { get; set; }
    public string StatusCadastro { get; set; }
    public string DescricaoStatusCadastro { get; set; }
    public IList<int?> IdsDestinosImovel { get; set; }
    public IList<int> OidsProfissionaisIndicadores { get; set; }
    public IList<LojaCompraFasesObra> LojasComprasFasesObra { get; set; }
    public IList<MotivoPerdaVendaObra> MotivosPerdaVenda { get; set; }
    public IList<int> OidsProfissionaisTecnicos { get; set; }
    public IList<int?> IdsListaStatusObra { get; set; }
    public IList<FaseObraObra> FasesObra { get; set; }
}
