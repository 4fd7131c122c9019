/*
 * Finds the addresses registered for a postal code. The input is stripped of spaces, hyphens and
 * dots and must then be exactly eight digits. The table is then searched for both the bare and the
 * hyphenated form. Matching rows are loaded with their city and projected into output records. No
 * match gives a success with a null list, and any exception becomes an error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Cep
{
    /// <summary>
    /// Busca na tabela CEP os endereços (logradouro, bairro, cidade e UF) de um CEP.
    /// Devolve Resultado nulo quando o CEP não está cadastrado.
    /// </summary>
    public class BuscarEnderecoPorCep
    {
        public ResultadoOperacao<List<BuscarEnderecoPorCepOutput>> Executar(BuscarEnderecoPorCepInput input, EnterpriseDBContext dbContext)
        {
            try
            {
                var cep = _RemoverMascara(input?.Cep);

                // Example: " 01310-100" becomes "01310100" and passes, while "1310-100" leaves
                // seven characters and fails. A null input or Cep becomes an empty string and also
                // fails here.
                if (cep.Length != 8 || !cep.All(char.IsDigit))
                    return ResultadoOperacao<List<BuscarEnderecoPorCepOutput>>.ErroValidacao($"CEP [{input?.Cep}] inválido: informe os 8 dígitos do CEP.");

                // A tabela pode guardar o CEP com ou sem o hífen.
                var cepComMascara = cep.Substring(0, 5) + "-" + cep.Substring(5, 3);

                // ToList runs the query before Select, so trimming and fallbacks happen in memory.
                // The city name prefers the row's NomeCidade over the joined city. Cep always
                // holds the bare eight-digit form.
                var enderecos = dbContext.CEPs
                    .Include(c => c.Cidade)
                    .Where(c => c.CodigoCep == cep || c.CodigoCep == cepComMascara)
                    .ToList()
                    .Select(c => new BuscarEnderecoPorCepOutput
                    {
                        Cep = cep,
                        Logradouro = c.Logradouro?.Trim(),
                        Bairro = c.Bairro?.Trim(),
                        BairroOid = c.CategoriaBairroOid,
                        Cidade = (c.NomeCidade ?? c.Cidade?.Nome)?.Trim(),
                        CidadeOid = c.CidadeOid,
                        EstadoOid = c.Cidade?.ProvinciaOid,
                        Uf = c.UF?.Trim()
                    })
                    .ToList();

                return ResultadoOperacao<List<BuscarEnderecoPorCepOutput>>.Sucesso(enderecos.Count > 0 ? enderecos : null);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<List<BuscarEnderecoPorCepOutput>>.Obter(ex);
            }
        }

        /// <summary>
        /// Removes whitespace, hyphens and dots anywhere in the text. Letters and other characters
        /// stay, so the digit check rejects them.
        /// </summary>
        private static string _RemoverMascara(string cep)
            => new string((cep ?? string.Empty).Where(c => !char.IsWhiteSpace(c) && c != '-' && c != '.').ToArray());
    }

    public record BuscarEnderecoPorCepInput
    {
        public string Cep { get; set; }

        public int? UsuarioOid { get; set; }
    }

    public record BuscarEnderecoPorCepOutput
    {
        public string Cep { get; set; }
        public string Logradouro { get; set; }
        public string Bairro { get; set; }
        public int? BairroOid { get; set; }
        public string Cidade { get; set; }
        public int CidadeOid { get; set; }
        public int? EstadoOid { get; set; }
        public string Uf { get; set; }
    }
}
