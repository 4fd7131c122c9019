/*
 * Decides whether a receipt needs a new financial act, saves one if so, and returns its key with
 * the receipt number read back from the database. Executar wraps the work so callers get a
 * ResultadoOperacao instead of an exception. _Executar picks the act type from the input lists,
 * stamps both audit dates with one database time, saves, then queries the stored Nome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Enterprise.Utils;

namespace Enterprise.UseCases.Recebimento
{
    public class ObterReciboAtoFinanceiro
    {
        public ResultadoOperacao<ObterReciboAtoFinanceiroOutput> Executar
           (
                ObterReciboAtoFinanceiroInput input,
                EnterpriseDBContext dbContext
            )
        {
            try
            {
                return new ResultadoOperacao<ObterReciboAtoFinanceiroOutput>
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = _Executar(input, dbContext),
                };

            }
            catch (Exception e)
            {
                // Any exception from _Executar, including a failed SaveChanges, becomes a
                // non-success result here rather than propagating.
                return ObterResultadoOperacaoParaExcecao<ObterReciboAtoFinanceiroOutput>.Obter(e);
            }
        }
        private static ObterReciboAtoFinanceiroOutput _Executar
            ( ObterReciboAtoFinanceiroInput input, EnterpriseDBContext dbContext)
        {
            ObterReciboAtoFinanceiroOutput retorno = null;

            // Creates an act only if some upfront item has an OidTipo other than 10307, or the
            // multi-receipt list is non-empty and TotalReceber is zero or negative; e.g. one
            // upfront item of type 10307, two multi items and TotalReceber 50 creates nothing.
            if ((input.RecebeAVista != null
                    && input.RecebeAVista.Any(p => p.OidTipo != 10307))
            || (input.ReceberVarios is not null && input.ReceberVarios.Count > 0
                    && input.TotalReceber <= 0))
            {
                var tipoDeAtoFinanceiro = TipoDeAtoFinanceiro.Receber_Baixa;

                // This check runs whichever branch above was taken, so one matching multi item
                // changes the type even when entry came through the upfront list.
                if (input.ReceberVarios != null
                    && input.ReceberVarios.Any(p => p.TipoOid == 23669
                                                            && p.AdiantamentoContabilidade))
                {
                    tipoDeAtoFinanceiro = TipoDeAtoFinanceiro.Receber_CreditoAdiantamento;
                }

                //--------------------------------------------------------
                //Vamos criar o ATO FINANCEIRO...

                DateTime criadoEm = new ObterDataHoraBD().Executar(dbContext);
                // Both timestamps come from the single database time read above, so CriadoEm and
                // AtualizadoEm are identical on creation.
                AtoFinanceiro atoFinanceiro = new AtoFinanceiro
                {
                    Oid = new GerarOid().Executar<AtoFinanceiro>(dbContext),

                    EscopoOid = 7,

                    CriadoPorOid = input.OidUsuario,
                    AtualizadoPorOid = input.OidUsuario,
                    Codigo = string.Empty,
                    CriadoEm = criadoEm,
                    AtualizadoEm = criadoEm,
                    Observacao = string.Empty,
                    Nome = string.Empty,
                    EstornoOid = 7,
                    DocumentoDeDevolucaoOid = 7,

                    TipoOid = (int)tipoDeAtoFinanceiro,
                    Data = input.Data,
                };

                atoFinanceiro.PreservarCamposDeAuditoriaPreenchidos();
                dbContext.AtosFinanceiros.Add(atoFinanceiro);
                // Saved immediately because the query below reads from the database and would not
                // see an entity that was only added.
                dbContext.SaveChanges();

                //--------------------------------------------------------

                retorno = new ObterReciboAtoFinanceiroOutput {
                    OidAtoFinanceiro = atoFinanceiro.Oid,
                    NumeroRecibo = dbContext.AtosFinanceiros
                                    .AsNoTracking()
                                    .Where(p => p.Oid == atoFinanceiro.Oid)
                                    .Select(p => p.Nome)
                                    .FirstOrDefault(),
                };
            }
            // Null when no act was created; Executar still reports SUCESSO with a null Resultado.
            return retorno;
        }
    }

    //------------------------
    //--- 01/ Input

    public record ObterReciboAtoFinanceiroInput
    {
        /// <summary>
        /// Only compared against zero in the creation condition; its magnitude is otherwise unused.
        /// </summary>
        public decimal TotalReceber { get; set; }
        public DateTime Data { get; set; }
        public int OidUsuario { get; set; }
        /// <summary>
        /// Null and empty are both treated as no multi-receipt items.
        /// </summary>
        public List<ObterReciboAtoFinanceiroInputReceberVarios> ReceberVarios { get; set; }
        public List<ObterReciboAtoFinanceiroInputRecebeAVista> RecebeAVista { get; set; }
    }

    //------------------------
    //--- 02/ Output

    public record ObterReciboAtoFinanceiroOutput
    {
        public Int32 OidAtoFinanceiro { get; set; }
        public String NumeroRecibo { get; set; }
    }
}
