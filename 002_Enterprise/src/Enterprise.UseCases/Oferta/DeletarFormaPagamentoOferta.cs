/*
 * Removes every payment-plan row linking an offer to a payment form, inside a transaction that is
 * committed only when the result is not an error. Executar opens the transaction and runs
 * _ExecutarValidacoes; when all rules pass, _ContinuarAposValidacoes creates the offer's
 * ##OFERTA## unique key, deletes the rows, logs the deleted document types, and in its finally
 * block drops the key through a second context. Validation refuses the request while that key
 * exists.
 */
using System.Text.Json.Serialization;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Oferta
{
    public record DeletarFormaPagamentoOfertaInput()
    {
        [JsonIgnore]
        public int OidOferta { get; set; }
        [JsonIgnore]
        public int OidFormaPagamento { get; set; }
        [JsonIgnore]
        public int? OidUsuario { get; set; }
        [JsonIgnore]
        public int? OidFilialUsuario { get; set; }
    }

    public class DeletarFormaPagamentoOferta
    {
        public ResultadoOperacao<GenericDeletarOutput> Executar(DeletarFormaPagamentoOfertaInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // Allows each query and save up to five minutes before timing out.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));
                transactionContext.BeginTransaction(dbContext);
                // Validation runs after BeginTransaction, so its reads share the transaction with
                // the deletions.
                var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

                // Invalid input becomes error E000A with the validation message in %mensagem; no
                // rows are touched.
                var resultado = resultadoValidacao.DadosValidos
                        ? _ContinuarAposValidacoes(filtros, dbContext, transactionContext)
                        : new ResultadoOperacao<GenericDeletarOutput>
                        {
                            Resultado = null,
                            Status = StatusOperacao.ERRO,
                            Erro = new ErroSistema
                            {
                                CodigoErro = "E000A",
                                Mensagem = new ObterMensagemErro().Executar("E000A",
                                    new Dictionary<string, string>
                                    {
                                            { "%mensagem", resultadoValidacao.Mensagem }
                                    }),
                            },
                        };
                // Any error status, including one from the log write, undoes the deletions;
                // otherwise they are committed.
                if (resultado.Status == StatusOperacao.ERRO)
                    transactionContext.Rollback();
                else
                    transactionContext.Commit();
                return resultado;
            }
            catch (Exception ex)
            {
                // Exceptions roll back and are converted into an error result instead of
                // propagating.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<GenericDeletarOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<DeletarFormaPagamentoOfertaInput> _ExecutarValidacoes(DeletarFormaPagamentoOfertaInput filtros, EnterpriseDBContext dbContext)
        {
            // Checks for ##OFERTA## followed by the offer id, e.g. ##OFERTA##42 for offer 42; its
            // presence means the offer is in use.
            var existeChaveUnica = dbContext.ChavesUnicas
                .Any(x => x.Descricao == "##OFERTA##" + filtros.OidOferta);

            return new PipelineValidacoes<DeletarFormaPagamentoOfertaInput>(filtros)
              .Adicionar(_ =>
                dbContext.Promocoes.Any(x => x.Oid == filtros.OidOferta),
                $"Oferta não cadastrada.")
              .Adicionar(_ =>
                dbContext.PromocoesPlano.Any(i => i.OidPromocao == filtros.OidOferta && i.OidPlanoPagamento == filtros.OidFormaPagamento),
                $"Forma de pagamento [{filtros.OidFormaPagamento}] não cadastrada para esta oferta.")
              .Adicionar(_ =>
                !existeChaveUnica,
                $"Oferta em uso por outro usuário.")
              .Executar();
        }

        public ResultadoOperacao<GenericDeletarOutput> _ContinuarAposValidacoes(DeletarFormaPagamentoOfertaInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            ChaveUnica chaveUnica = dbContext.ChavesUnicas.Where(i => i.Descricao == "##OFERTA##" + filtros.OidOferta + "").SingleOrDefault();
            try
            {
                // Marks the offer as in use before changing it; the retry callback keeps the
                // current value for every attempt.
                new GerarChaveUnica().Executar<int>(filtros.OidOferta, "##OFERTA##", dbContext, (valorAtual, numeroTentativas) => valorAtual);
                var oferta = dbContext.Promocoes.Find(filtros.OidOferta);
                // Several rows may match, differing in OidTipoDocumento; all are removed in one
                // SaveChanges.
                var promocaoPlano = dbContext.PromocoesPlano.Where(p => p.OidPromocao == filtros.OidOferta && p.OidPlanoPagamento == filtros.OidFormaPagamento).ToList();
                // Comma-separated document type ids, e.g. rows with types 3 and 7 give 3,7.
                var tiposDocumentoExcluido = string.Join(",", promocaoPlano.Select(l => l.OidTipoDocumento));
                promocaoPlano.ForEach(promocaoPlano =>
                {
                    dbContext.Remove(promocaoPlano);
                });
                dbContext.SaveChanges();
                var nomeOferta = oferta.Nome?.Length > 100 ? oferta.Nome.Substring(0, 100) : oferta.Nome;
                var sTextoHistoricoAlteracao = $"Tipos de documento excluidos [{tiposDocumentoExcluido}]";
                // The change text is limited to 250 characters and the offer name above to 100;
                // shorter values are kept as they are.
                sTextoHistoricoAlteracao = sTextoHistoricoAlteracao?.Length > 250 ? sTextoHistoricoAlteracao.Substring(0, 250) : sTextoHistoricoAlteracao;
                var gravarLogOperacaoResultado = new GravarLogOperacao().Executar(new GravarLogOperacaoInput
                {
                    Tipo = Operacao.EXCLUSAO,
                    Historico = $"Excluída a Forma de Pagamento [{filtros.OidFormaPagamento}] de [{nomeOferta}] - {oferta.Inicio:dd/MM/yyyy} {oferta.HorarioInicio} a {oferta.Termino:dd/MM/yyyy} {oferta.HorarioTermino} V:{ObterVersao._()}",
                    HistoricoAlteracao = sTextoHistoricoAlteracao,
                    UsuarioOid = filtros.OidUsuario,
                    Filial = dbContext.Filiais.Find(filtros.OidFilialUsuario)?.CodigoFilial,
                    Opcao = $"API Enterprise - DELETE - Ofertas/{filtros.OidOferta}/formasDePagamento/{filtros.OidFormaPagamento}",
                    Arquivo = "PROMOCAOPLA",
                }, dbContext, transactionContext);

                // Status and error come from the log write; Excluido is true only when logging
                // succeeded.
                return new ResultadoOperacao<GenericDeletarOutput>
                {
                    Resultado = gravarLogOperacaoResultado.Status == StatusOperacao.SUCESSO
                    ? new()
                    {
                        Excluido = true,
                    } : null,
                    Erro = gravarLogOperacaoResultado.Erro,
                    Status = gravarLogOperacaoResultado.Status
                };
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success and on exception; the key lookup and removal use a new context
                // from ObterNovo, with its own SaveChanges, and nothing is removed when no key
                // exists.
                using var dbContext2 = dbContext.ObterNovo(false);
                chaveUnica = dbContext2.ChavesUnicas.Where(i => i.Descricao == "##OFERTA##" + filtros.OidOferta + "").SingleOrDefault();
                if (chaveUnica is not null)
                {
                    dbContext2.Remove(chaveUnica);
                    dbContext2.SaveChanges();
                }
            }
        }
    }
}
