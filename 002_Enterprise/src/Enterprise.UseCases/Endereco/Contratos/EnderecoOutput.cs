/*
 * Record carrying an address: its Oid, a city Oid and an optional state Oid, street-level text
 * fields, UF, latitude and longitude kept as strings, category Oids and a nested CidadeOutput.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Enterprise.Logging;
using System.Transactions;
using Enterprise.UseCases.Parametro;
using Microsoft.EntityFrameworkCore;
using Enterprise.Services;
using System.Text.Json;
using Enterprise.UseCases.Cidade.Contratos;

namespace Enterprise.UseCases.Endereco.Contratos
{
    /// <summary>
    /// Record equality compares every property. CategoriasOids, being a List, is compared by
    /// reference, so two outputs with equal but separate lists are not equal.
    /// </summary>
    public record EnderecoOutput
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
        public List<int> CategoriasOids { get; set; }
        public CidadeOutput Cidade { get; set; }
    }
}
