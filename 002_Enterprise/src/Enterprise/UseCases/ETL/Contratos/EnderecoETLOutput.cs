/*
 * Output record for an address written by the ETL load, combining the city reference, its optional
 * state, the street fields, coordinates as strings, category ids and the nested city data.
 */
using System.Collections.Generic;
using Enterprise.UseCases.Cidade.Contratos;

namespace Enterprise.UseCases.ETL.Contratos;

/// <summary>
/// Endereço gravado pela carga ETL (montado por ConversorEnderecoETLOutput).
/// </summary>
public record EnderecoETLOutput
{
    public int Oid { get; set; }
    public int CidadeOid { get; set; }
    public int? EstadoOid { get; set; }
    public string Bairro { get; set; }
    public string Complemento { get; set; }
    public string Numero { get; set; }
    public string Cep { get; set; }
    public string Rua { get; set; }
    public string Referencia { get; set; }
    public string Uf { get; set; }
    public string Latitude { get; set; }
    public string Longitude { get; set; }
    /// <summary>
    /// A list here, while the input PessoaEnderecoETL carries its categories as a nullable array.
    /// </summary>
    public List<int> CategoriasOids { get; set; }
    public CidadeOutput Cidade { get; set; }
}
