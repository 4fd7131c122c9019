/*
 * Flattens an Endereco entity into an EnderecoETLOutput contract. It copies scalar fields, reads
 * latitude and longitude from the address's additional data, sorts its category Oids and builds a
 * small city contract. Null navigations give null output fields.
 */
using System.Linq;
using Enterprise.UseCases.ETL.Contratos;
using Enterprise.Utils;
using Enterprise.UseCases.Cidade.Contratos;

namespace Enterprise.UseCases.ETL.Conversores
{
    public static class ConversorEnderecoETLOutput
    {
        public static EnderecoETLOutput ConverterObjetoEnderecoEmEnderecoOutput(Models.Endereco endereco)
        {
            // Latitude and Longitude take the ValorTexto of the first Aditivo whose
            // DadoAdicionalOid matches, or null when there is no such entry. CategoriasOids is
            // sorted ascending, so categories 7 and 3 give [3, 7]. Uf and EstadoOid stay null when
            // Cidade or its Provincia is missing.
            var contratoEndereco = new EnderecoETLOutput
            {
                Oid = endereco.Oid,
                CidadeOid = System.Convert.ToInt32(endereco.CidadeOid),
                Bairro = endereco.Bairro,
                Complemento = endereco.Complemento,
                Numero = endereco.Numero,
                Cep = endereco.Cep,
                Rua = endereco.Rua,
                Uf = endereco.Cidade?.Provincia?.Sigla,
                Referencia = endereco.Referencia,
                Latitude = endereco.Aditivos?.Where(x => x.DadoAdicionalOid == Oids.Oid.DadoAdicional.Endereco.LATITUDE).FirstOrDefault()?.ValorTexto,
                Longitude = endereco.Aditivos?.Where(x => x.DadoAdicionalOid == Oids.Oid.DadoAdicional.Endereco.LONGITUDE).FirstOrDefault()?.ValorTexto,
                CategoriasOids = endereco.Classificacoes != null ? endereco.Classificacoes.Select(x => x.Categoria.Oid).OrderBy(x => x).ToList() : null,
                Cidade = endereco.Cidade != null ? new CidadeOutput { Oid = endereco.Cidade.Oid, Nome = endereco.Cidade.Nome, OidProvincia = (int)endereco.Cidade.ProvinciaOid } : null,
                EstadoOid = endereco.Cidade?.Provincia?.Oid
            };

            return contratoEndereco;
        }
    }
}
