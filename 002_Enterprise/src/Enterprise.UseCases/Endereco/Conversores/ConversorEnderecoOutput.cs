/*
 * Maps an address entity to its output record, reading only the related data already loaded on the
 * entity. Navigations that are not loaded leave the matching fields null.
 */
using System.Linq;
using Enterprise.UseCases.Cidade.Contratos;
using Enterprise.UseCases.Endereco.Contratos;

namespace Enterprise.UseCases.Endereco.Conversores
{
    /// <summary>
    /// Conversor para transformar Model Endereco em EnderecoOutput
    /// </summary>
    public static class ConversorEnderecoOutput
    {
        /// <summary>
        /// Converte um Model Endereco em EnderecoOutput (cidade, classificações e aditivos quando carregados).
        /// </summary>
        public static EnderecoOutput ConverterObjetoEnderecoEmEnderecoOutput(this Models.Endereco endereco)
        {
            // A null entity maps to null, not to an empty output.
            if (endereco == null)
                return null;

            // A null CidadeOid becomes 0 through Convert.ToInt32. Latitude and longitude come from
            // the first attribute with the matching DadoAdicional id. Categories drop null ids and
            // are sorted ascending, so {12, null, 5} becomes [5, 12]. That list is null, not
            // empty, when Classificacoes was not loaded. Uf and EstadoOid need both Cidade and
            // Provincia loaded.
            return new EnderecoOutput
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
                CategoriasOids = endereco.Classificacoes != null ? endereco.Classificacoes.Where(x => x.CategoriaOid != null).Select(x => (int)x.CategoriaOid).OrderBy(x => x).ToList() : null,
                Cidade = endereco.Cidade != null ? new CidadeOutput { Oid = endereco.Cidade.Oid, Nome = endereco.Cidade.Nome, OidProvincia = System.Convert.ToInt32(endereco.Cidade.ProvinciaOid) } : null,
                EstadoOid = endereco.Cidade?.Provincia?.Oid
            };
        }
    }
}
