/*
 * Lists active banking persons. PessoasBancarias rows are filtered, ordered by Nome, copied into
 * PessoaBancariaOutput records and returned inside a ListarPessoasBancariasOutput with status
 * SUCESSO. Executar only wraps the query so that any exception becomes a ResultadoOperacao through
 * ObterResultadoOperacaoParaExcecao. No transaction is opened, since nothing is written.
 */
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.PessoaBancaria
{
    public record ItemLocalDeRecebimentoOutput
    {
        public int Oid { get; set; }
        public string Nome { get; set; }
        public string Codigo { get; set; }
        public byte Tipo { get; set; }
        public string TipoDescricao { get; set; }
        public int EscopoOid { get; set; }
        public bool UltimoNivel { get; set; }
        public List<ItemLocalDeRecebimentoOutput> Itens { get; set; }

    }

    public record ListarLocalDeRecebimentoOutput
    {
        public List<ItemLocalDeRecebimentoOutput> LocalDeRecebimento { get; set; }
    }

    public class ListarPessoasBancarias
    {
        public ResultadoOperacao<ListarPessoasBancariasOutput> Executar(EnterpriseDBContext dbContext)
        {
            try
            {
                return _ListarPessoasBancarias(dbContext);
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<ListarPessoasBancariasOutput>.Obter(e);
            }
        }

        private ResultadoOperacao<ListarPessoasBancariasOutput> _ListarPessoasBancarias(EnterpriseDBContext dbContext)
        {
            // The query stays deferred until ToList, so the filter and the ordering are both
            // applied when ToList runs.
            var pessoasBancariasQuery = dbContext.PessoasBancarias.Select(x => x);
            // Keeps rows that are not deleted and have EscopoOid 7, and leaves out the row whose
            // Oid is 7.
            pessoasBancariasQuery = pessoasBancariasQuery.Where(x => x.Oid != 7 && x.Excluido == false && x.EscopoOid == 7);

            // When no rows match, this yields an empty list, so the result is SUCESSO with no
            // items rather than an error.
            var pessoasBancarias = pessoasBancariasQuery.OrderBy(x => x.Nome).ToList();

            return new ResultadoOperacao<ListarPessoasBancariasOutput>()
            {
                Resultado = new ListarPessoasBancariasOutput()
                {
                    PessoaBancaria = _MontarListaPessoasBancariasOutput(pessoasBancarias, dbContext)
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };

        }

        private List<PessoaBancariaOutput> _MontarListaPessoasBancariasOutput(List<Models.PessoaBancaria> pessoasBancarias, EnterpriseDBContext dbContext)
        {
            List<PessoaBancariaOutput> listaPessoasBancarias = new List<PessoaBancariaOutput>();

            pessoasBancarias?.ForEach(pessoaBancaria =>
            {

                // Only Oid, Nome, Codigo and Tipo are copied; Excluido and EscopoOid stay out of
                // the output.
                PessoaBancariaOutput pessoaBancariaOutput = new PessoaBancariaOutput()
                {
                    Oid = pessoaBancaria.Oid,
                    Nome = pessoaBancaria.Nome,
                    Codigo = pessoaBancaria.Codigo,
                    Tipo = pessoaBancaria.Tipo
                };

                listaPessoasBancarias.Add(pessoaBancariaOutput);
            });

            return listaPessoasBancarias;
        }
    }

    public record PessoaBancariaOutput
    {
        public int Oid { get; set; }
        public string Nome { get; set; }
        public string Codigo { get; set; }
        /// <summary>
        /// Tipo is declared as double, so the model's value is converted to double on assignment.
        /// </summary>
        public double Tipo { get; set; }

    }

    public class ListarPessoasBancariasOutput
    {
        /// <summary>
        /// On success this list is never null, since _MontarListaPessoasBancariasOutput always
        /// returns a list, possibly an empty one.
        /// </summary>
        public List<PessoaBancariaOutput> PessoaBancaria { get; set; }
    }




}
