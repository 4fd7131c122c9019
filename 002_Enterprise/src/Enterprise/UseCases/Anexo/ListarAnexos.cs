/*
 * Reads every anexo of one EntidadeOid, oldest Data first, and projects each into a nested Item,
 * taking NomeAnexo from the linked ItemExterno in the same query. An entity with no anexos yields
 * Sucesso with an empty Itens list, not null. Any exception becomes a ResultadoOperacao through
 * ObterResultadoOperacaoParaExcecao. Nothing is written, so no transaction is opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Anexo
{
    /// <summary>
    /// Lista os anexos (ANEXO + ITEMEXTERNO) de uma entidade.
    /// </summary>
    public class ListarAnexos
    {
        public class Input
        {
            public int EntidadeOid { get; set; }
        }

        public class Output
        {
            public List<Item> Itens { get; set; }
        }

        public class Item
        {
            public int OidAnexo { get; set; }
            public int OidItemExterno { get; set; }
            public string NomeAnexo { get; set; }
            public DateTime DataAnexo { get; set; }
        }

        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                // AsNoTracking is enough because the rows are only projected into new objects,
                // never changed or saved.
                var itens = dbContext.Anexos
                    .AsNoTracking()
                    .Where(a => a.EntidadeOid == input.EntidadeOid)
                    .OrderBy(a => a.Data)
                    .Select(a => new Item
                    {
                        OidAnexo = a.Oid,
                        OidItemExterno = a.ItemOid,
                        NomeAnexo = a.ItemExterno.Nome,
                        DataAnexo = a.Data
                    })
                    .ToList();

                return ResultadoOperacao<Output>.Sucesso(new Output { Itens = itens });
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
            }
        }
    }
}
