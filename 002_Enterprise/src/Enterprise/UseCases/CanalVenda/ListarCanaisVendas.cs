/*
 * Lists sales channels (CanaisVenda) that match an id or a description prefix. Executar defaults a
 * null filter, runs the validation pipeline and either returns an E000A error or queries the
 * context. The query result is then mapped to output records. Validation needs at least one
 * filter, so an empty request never reaches the database. Any exception along the way becomes an
 * error ResultadoOperacao from ObterResultadoOperacaoParaExcecao instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.CanalVenda
{
    public class ListarCanaisVenda
    {
        public ResultadoOperacao<ListarCanaisVendaOutput> Executar(ListarCanaisVendaInput filtros,
                                                                EnterpriseDBContext dbContext)
        {
            ResultadoOperacao<ListarCanaisVendaOutput> statusOperacao;

            try
            {
                // A null input becomes an empty filter so validation can reject it with a message
                // rather than throwing on a null dereference.
                filtros = filtros ?? new ListarCanaisVendaInput();

                ResultadoValidacao<ListarCanaisVendaInput> validacoesResultado = _ExecutarValidacoes(filtros, dbContext);

                if (validacoesResultado.DadosValidos)
                {
                    return _ContinuarAposValidacoes(filtros, dbContext);
                }
                else
                {
                    // The validation text is injected into the shared E000A message template
                    // through the %mensagem placeholder.
                    statusOperacao = new ResultadoOperacao<ListarCanaisVendaOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                            {
                                { "%mensagem", validacoesResultado.Mensagem }
                            })
                        }
                    };
                }

                return statusOperacao;
            }
            catch (Exception e)
            {
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<ListarCanaisVendaOutput>.Obter(e);
            }

        }

        public ResultadoValidacao<ListarCanaisVendaInput> _ExecutarValidacoes(ListarCanaisVendaInput filtros,
                                                                      EnterpriseDBContext dbContext)
        {
            PipelineValidacoes<ListarCanaisVendaInput> validacoes = new PipelineValidacoes<ListarCanaisVendaInput>(filtros);

            // Only presence is checked here: Id = 0 passes this rule and later lists every channel
            // with a positive id.
            validacoes.Adicionar(_ => filtros.Id != null || !string.IsNullOrWhiteSpace(filtros.Descricao), "É obrigatório informar pelo menos um dos filtros da listagem.");

            return validacoes.Executar();
        }

        private ResultadoOperacao<ListarCanaisVendaOutput> _ContinuarAposValidacoes(ListarCanaisVendaInput filtros,
                                                                                    EnterpriseDBContext dbContext)
        {
            Log log = new Log("ListarCanaisVendas");
            var query = dbContext.CanaisVenda.Select(x => x);

            // With Id 5 the query keeps only row 5. With Id 0, a negative id or a null id (the
            // comparison is false), it keeps all rows with Id > 0.
            query = query.Where(x => filtros.Id > 0 ? x.Id == filtros.Id : x.Id > 0);
            // This is a prefix match, applied only when Descricao is non-empty. A whitespace-only
            // value still passes this check and is used as the prefix.
            query = string.IsNullOrEmpty(filtros.Descricao) ? query : query.Where(x => x.Descricao.StartsWith(filtros.Descricao));

            // Results are sorted by description before mapping, and that order is kept in the
            // output list.
            List<Enterprise.Models.CanalVenda> canaisVendas = query.OrderBy(x => x.Descricao)
                                                                   .ToList();

            return new ResultadoOperacao<ListarCanaisVendaOutput>()
            {
                Resultado = new ListarCanaisVendaOutput() { CanalVenda = _MontarListaCanaisVendaOutput(canaisVendas, dbContext) },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Copies each entity's Id, Descricao and Inativo into a contract record, so the entity
        /// itself is not returned. A null list yields an empty list.
        /// </summary>
        private List<Contratos.CanaisVendaListarOutput> _MontarListaCanaisVendaOutput(List<Enterprise.Models.CanalVenda> canaisVenda,
                                                                                                   EnterpriseDBContext dbContext)
        {
            List<Contratos.CanaisVendaListarOutput> listaCanaisVenda = new List<Contratos.CanaisVendaListarOutput>();
            canaisVenda?.ForEach(canalVenda =>
            {

                Contratos.CanaisVendaListarOutput canaisVendasOutput = new Contratos.CanaisVendaListarOutput()
                {
                    Id = canalVenda.Id,
                    Descricao = canalVenda.Descricao,
                    Inativo = canalVenda.Inativo
                };

                listaCanaisVenda.Add(canaisVendasOutput);
            });

            return listaCanaisVenda;
        }
    }

    public class ListarCanaisVendaInput
    {
        public int? Id { get; set; }
        public string Descricao { get; set; }
    }

    public class ListarCanaisVendaOutput
    {
        /// <summary>
        /// Holds the list of matching channels. When nothing matches, this is an empty list, not
        /// null.
        /// </summary>
        public List<Contratos.CanaisVendaListarOutput> CanalVenda { get; set; }
    }
}
