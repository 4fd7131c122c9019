/*
 * Finds the branch linked to a user and returns that branch's address and phone numbers. A
 * Utilizacoes row with a fixed UnidadeOid and the user's Oid supplies the branch. That branch's
 * first address, then the address's city and the city's province, are loaded one after another,
 * each query depending on the previous one. Communication values in two category Oids are
 * collected as phones. If no branch is linked, an E000A error result is returned; exceptions are
 * turned into a failed result.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Filial
{
    public class ObterOutrosDadosFilial
    {
        public ResultadoOperacao<OutrosDadosFilialOutput> Executar(int usuarioOid, EnterpriseDBContext dbContext)
        {
            try
            {
                return _ObterNoBanco(usuarioOid, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<OutrosDadosFilialOutput>.Obter(ex);
            }
        }
        public ResultadoOperacao<OutrosDadosFilialOutput> _ObterNoBanco(int usuarioOid, EnterpriseDBContext dbContext)
        {
            // The Include loads FilialUtilizada with the row, so its Oid can be read without
            // another query.
            var listFilial =
                dbContext.Utilizacoes
                    .Select(x => x)
                    .Include(x => x.FilialUtilizada)
                    .Where(x => x.UnidadeOid == 10449 && x.ItemOid == usuarioOid)
                    .FirstOrDefault();

            var OidFilial = listFilial?.FilialUtilizada?.Oid;

            // No matching row and a row without a loaded branch both end here as the same "Filial
            // não encontrada" error.
            if (OidFilial == null)
                return new ResultadoOperacao<OutrosDadosFilialOutput>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new() { ["%mensagem"] = "Filial não encontrada" }),
                    }
                };


            // Only the first address stored for the branch Oid is used; its CidadeOid drives the
            // city lookup below.
            var enderecoFilial =
                dbContext.Enderecos
                        .Where(x => x.PessoaOid == OidFilial)
                        .FirstOrDefault();

            var ciadeFilial =
                dbContext.Cidades
                    .Where(x => x.Oid == enderecoFilial!.CidadeOid)
                    .FirstOrDefault();

            var provincia =
                dbContext.Provincias
                    .Where(x => x.Oid == ciadeFilial!.ProvinciaOid)
                    .FirstOrDefault();

            // ToList runs the query at once, so a branch with no communications in these
            // categories yields an empty list, not null.
            var telefones =
                dbContext.Comunicacoes
                    .Where(x => x.ItemOid == OidFilial)
                    .Where(x => x.Categoria.Oid == 1071 || x.Categoria.Oid == 1075)
                    .Select(x => x.Valor)
                    .ToList();

            return new ResultadoOperacao<OutrosDadosFilialOutput>()
            {
                Resultado = _MontarEnderecoFilialOutput(enderecoFilial!, ciadeFilial!, provincia!, telefones),
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Flattens the entities into the output. Every field is read with '?.', so a missing
        /// address, city or province leaves its fields null instead of throwing. UF comes from the
        /// province's Sigla.
        /// </summary>
        public OutrosDadosFilialOutput _MontarEnderecoFilialOutput(
            Models.Endereco enderecoFilial,
            Models.Cidade cidadeFilal,
            Models.Provincia provincia,
            List<string> telefones)
        {
            var enderecoOut = new EnderecoFilialOutput()
            {
                Rua = enderecoFilial?.Rua,
                Numero = enderecoFilial?.Numero,
                Bairro = enderecoFilial?.Bairro,
                Cidade = cidadeFilal?.Nome,
                Cep = enderecoFilial?.Cep,
                UF = provincia?.Sigla,
            };

            var result = new OutrosDadosFilialOutput()
            {
                Endereco = enderecoOut,
                Telefones = telefones,
            };

            return result;
        }
    }

    /// <summary>
    /// Holds the flattened address sent back inside OutrosDadosFilialOutput. Every property is
    /// nullable because each may come from an entity that was not found.
    /// </summary>
    public record EnderecoFilialOutput
    {
        public string? Rua { get; set; }
        public string? Numero { get; set; }
        public string? Bairro { get; set; }
        public string? Cidade { get; set; }
        public string? Cep { get; set; }
        public string? UF { get; set; }
    }
}
