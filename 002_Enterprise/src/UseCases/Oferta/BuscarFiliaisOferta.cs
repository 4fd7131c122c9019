/*
 * Loads an offer by id together with its authorized items, pairing each item with the branch code
 * of the entity it points to, and wraps the outcome in a ResultadoOperacao. Executar sets the
 * command timeout and runs _ExecutarValidacoes to confirm the offer exists. Only then does it call
 * _ContinuarAposValidacoes. A failed check becomes an ERRO result with code E000A that carries the
 * validation message, and a thrown exception is turned into a result instead of propagating. The
 * two record types shape the successful result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Oferta.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Oferta
{
    /// <summary>
    /// Obtem as filiais autorizadas de uma oferta informada. Se não encontrar a oferta, retorna um erro.
    /// </summary>

    public class BuscarFiliaisOferta
    {
        /// <summary>
        /// Obtem o cadastro de uma oferta informada.
        /// </summary>
        /// <param name="oidOferta">Identificador da oferta para realizar a busca</param>
        /// <param name="dbContext">Contexto de banco de dados.</param>
        /// <returns>Retorna dados da oferta informada.</returns>
        public ResultadoOperacao<BucarFiliaisOfertaOutput> Executar(int oidOferta, EnterpriseDBContext dbContext)
        {
            try
            {
                // The five-minute timeout is set on the context before any query, so it covers the
                // existence check and every load below, and it stays on this context for later
                // commands.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

                ResultadoValidacao<int> resultadoValidacao = _ExecutarValidacoes(oidOferta, dbContext);

                ResultadoOperacao<BucarFiliaisOfertaOutput> resultadoOperacao;

                // Only a passed check reaches the data loads; otherwise the existence query is the
                // only database call.
                if (resultadoValidacao.DadosValidos)
                {
                    resultadoOperacao = _ContinuarAposValidacoes(oidOferta, dbContext);
                }
                else
                {
                    resultadoOperacao = new ResultadoOperacao<BucarFiliaisOfertaOutput>();
                    resultadoOperacao.Resultado = null;
                    resultadoOperacao.Status = StatusOperacao.ERRO;
                    resultadoOperacao.Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> {
                                                                                                { "%mensagem", resultadoValidacao.Mensagem }
                                                                                            })
                    };
                }

                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                // Exceptions from the timeout call, the validation or the queries all end here, so
                // callers receive a result object rather than an exception.
                return ObterResultadoOperacaoParaExcecao<BucarFiliaisOfertaOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<int> _ExecutarValidacoes(int oidOferta, EnterpriseDBContext dbContext)
        {
            // A single rule: the offer must exist in Promocoes. Its message feeds the %mensagem
            // entry of E000A in Executar.
            return new PipelineValidacoes<int>(oidOferta)
                .Adicionar(_ => dbContext.Promocoes.Any(x => x.Oid == oidOferta), "Oferta não cadastrada")
                .Executar();
        }

        /// <summary>
        /// Items are matched by OidItem equal to the offer id. The item list is materialized first,
        /// so the Select runs in memory and sends one Filiais query per item. With zero items the
        /// list is empty, not null.
        /// </summary>
        public ResultadoOperacao<BucarFiliaisOfertaOutput> _ContinuarAposValidacoes(int oidOferta, EnterpriseDBContext dbContext)
        {
            // Busca a promoção
            Promocao oferta = dbContext.Promocoes.Find(oidOferta);

            // Busca todos os itens autorizados associados à promoção
            List<ItemAutorizado> listaItensAutorizados = dbContext.ItensAutorizados
                                                      .Where(i => i.OidItem == oidOferta)
                                                      .ToList();

            // Cria a lista de saída com os dados de filial
            List<BuscarFiliaisOfertaItemAutorizadoOutput> listaFiliais = listaItensAutorizados.Select(itemAutorizado => new BuscarFiliaisOfertaItemAutorizadoOutput
            {
                ItemAutorizado = itemAutorizado,
                CodigoFilial = dbContext.Filiais
                                .Where(f => f.Oid == itemAutorizado.OidPessoa)
                                .Select(f => f.CodigoFilial) // Extraindo o campo específico
                                .FirstOrDefault()
            }).ToList();

            return new ResultadoOperacao<BucarFiliaisOfertaOutput>
            {
                Resultado = new BucarFiliaisOfertaOutput
                {
                    Promocao = oferta,
                    ListaItensAutorizados = listaFiliais
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }

    public record BuscarFiliaisOfertaItemAutorizadoOutput
    {
        public ItemAutorizado ItemAutorizado { get; set; }

        /// <summary>
        /// FirstOrDefault leaves this null when no branch has an Oid equal to the item's OidPessoa.
        /// </summary>
        public string CodigoFilial { get; set; }
    }

    public record BucarFiliaisOfertaOutput
    {
        public Promocao Promocao { get; set; }

        public List<BuscarFiliaisOfertaItemAutorizadoOutput> ListaItensAutorizados { get; set; }
    }
}
