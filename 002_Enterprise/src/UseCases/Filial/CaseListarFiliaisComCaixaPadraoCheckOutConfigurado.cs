/*
 * Finds the branches linked to a given definition and returns them as output records sorted by
 * branch code. Branch oids are first read from Aditivos rows whose DadoAdicionalOid equals the
 * definition oid, then used to filter branches loaded from FILIALCAD through raw SQL. Executar
 * wraps _ObterNoBanco, which hands the loaded entities to _MontarListaFiliaisOutput for mapping. A
 * definition with no linked rows yields SUCESSO with an empty Filiais list.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Filial
{
    public class ListarFiliaisComCaixaPadraoCheckOutConfigurado
    {
        /// <summary>
        /// Any exception thrown while querying or mapping is turned into a failed ResultadoOperacao
        /// by ObterResultadoOperacaoParaExcecao instead of reaching the caller.
        /// </summary>
        public ResultadoOperacao<ListarFiliaisComCaixaPadraoCheckOutConfiguradoOutput> Executar(int definicaoOid, EnterpriseDBContext dbContext)
        {
            try
            {
                return _ObterNoBanco(definicaoOid, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<ListarFiliaisComCaixaPadraoCheckOutConfiguradoOutput>.Obter(ex);
            }
        }

        public ResultadoOperacao<ListarFiliaisComCaixaPadraoCheckOutConfiguradoOutput> _ObterNoBanco(int definicaoOid, EnterpriseDBContext dbContext)
        {
            // The oids are materialized into a list first so the next query can filter with
            // Contains against an in-memory collection.
            var oidsFiliais = dbContext.Aditivos.Where(x => x.DadoAdicionalOid == definicaoOid).Select(x=> x.ItemOid).ToList();
            // COALESCE makes the FILIAL column read as an empty string instead of null; the Where
            // and OrderBy calls are composed on top of the raw SQL.
            var filiais = dbContext.Filiais.FromSql($"SELECT OID, CGC, CODEMPRESA, COALESCE(FILIAL,'') FILIAL, OIDEMPRESA, NOME FROM FILIALCAD").Where(x => oidsFiliais.Contains(x.Oid)).OrderBy(x=> x.CodigoFilial).ToList<Models.Filial>();           

            return new ResultadoOperacao<ListarFiliaisComCaixaPadraoCheckOutConfiguradoOutput>()
            {
                Resultado = new ListarFiliaisComCaixaPadraoCheckOutConfiguradoOutput()
                {
                    Filiais = _MontarListaFiliaisOutput(filiais)
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
        /// <summary>
        /// Copies each branch one-to-one into an output record, keeping the input order, which is
        /// already sorted by CodigoFilial.
        /// </summary>
        public List<FilialComCaixaPadraoCheckOutConfiguradoOutput> _MontarListaFiliaisOutput(List<Models.Filial> filiais)
        {            
            var FilialOutput = new List<FilialComCaixaPadraoCheckOutConfiguradoOutput>();
            filiais.ForEach(filial =>
            {
                FilialOutput.Add(new FilialComCaixaPadraoCheckOutConfiguradoOutput()
                {
                    Codigo = filial.CodigoFilial,
                    Nome = filial.Nome,
                    CodigoEmpresa = filial.CodigoEmpresa,
                    Cnpj = filial.Cnpj,
                    EmpresaOid = filial.EmpresaOid,
                    Oid = filial.Oid
                });
            });

            return FilialOutput;
        }
    }

    public record ListarFiliaisComCaixaPadraoCheckOutConfiguradoOutput
    {
        public List<FilialComCaixaPadraoCheckOutConfiguradoOutput> Filiais { get; set; }
    }
    public record FilialComCaixaPadraoCheckOutConfiguradoOutput
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string CodigoEmpresa { get; set; }
        public string Cnpj { get; set; }
        public int EmpresaOid { get; set; }
        public int Oid { get; set; }
    }
}
