/*
 * Reserves a requested number of Oids and returns them to the ETL caller. Executar first validates
 * that the count is positive. A valid count goes to _ContinuarAposValidacoes, which calls GerarOid
 * once per Oid, and an invalid one gives an E000A error result. Any exception is turned into a
 * result object instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.ETL
{
    public class ObterListaOidsETL
    {
        /// <summary>
        /// Returns a ResultadoOperacao in every case. It is SUCESSO with the Oid list, ERRO with
        /// code E000A for an invalid count, or whatever ObterResultadoOperacaoParaExcecao builds
        /// for an exception.
        /// </summary>
        public ResultadoOperacao<ObterListaOidsETLOutput> Executar(int quantidadeDeOids, EnterpriseDBContext dbContext)
        {
            try
            {
                var validacao = _ExecutarValidacoes(quantidadeDeOids);

                // The validation message is put into the E000A template through the %mensagem
                // placeholder.
                return validacao.DadosValidos
                    ? _ContinuarAposValidacoes(quantidadeDeOids, dbContext)
                    : new ResultadoOperacao<ObterListaOidsETLOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A",

                                                    new Dictionary<string, string>()
                                                    {
                                                        { "%mensagem", validacao.Mensagem }
                                                    }
                                            )
                        }
                    };
            }
            catch (Exception exc)
            {
                return ObterResultadoOperacaoParaExcecao<ObterListaOidsETLOutput>.Obter(exc);
            }
        }

        /// <summary>
        /// The pipeline gets the count as a string, but the rule ignores that value and tests the
        /// captured int. So 0 or -5 fail, and 1 passes.
        /// </summary>
        public ResultadoValidacao<string> _ExecutarValidacoes(int quantidadeDeOids)
            => new PipelineValidacoes<string>(quantidadeDeOids.ToString())
                    .Adicionar(
                        /*
                        1. Validar se QuantidadeDeOids é maior que zero
                        */
                        _ => quantidadeDeOids > 0,
                        "É obrigatório informar uma QuantidadeDeOids maior que zero.")
                    .Executar();

        /// <summary>
        /// Expects a positive count that has already passed validation. It does not check the count
        /// again.
        /// </summary>
        public ResultadoOperacao<ObterListaOidsETLOutput> _ContinuarAposValidacoes(int quantidadeDeOids, EnterpriseDBContext dbContext)
        {
            var geradorOid = new GerarOid();

            // Each element calls GerarOid for Item, so quantidadeDeOids = 3 makes Range yield 0, 1
            // and 2, which means three calls and three Oids in the order they were generated.
            var listaOids = Enumerable.Range(0, quantidadeDeOids).Select(_ => geradorOid.Executar<Item>(dbContext)).ToList();

            return new ResultadoOperacao<ObterListaOidsETLOutput>()
            {
                Resultado = new ObterListaOidsETLOutput()
                {
                    Oids = listaOids
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }

    /// <summary>
    /// Successful payload of ObterListaOidsETL, holding the generated Oids.
    /// </summary>
    public record ObterListaOidsETLOutput
    {
        public List<int> Oids { get; set; }
    }
}
