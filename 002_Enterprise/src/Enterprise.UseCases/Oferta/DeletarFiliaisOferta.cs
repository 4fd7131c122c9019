/*
 * Removes one branch, given by its code, from the authorized items of an offer, inside a
 * transaction that is committed only when the result is not an error. Executar opens the
 * transaction, runs _ExecutarValidacoes and, if every rule passes, _ContinuarAposValidacoes. That
 * step creates the offer's ##OFERTA## unique key, deletes the item, writes an operation log and
 * finally removes the key through a second context. Validation rejects the request while that key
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
    public record DeletarFiliaisOfertaInput()
    {
        [JsonIgnore]
        public int OidOferta { get; set; }

        [JsonIgnore]
        public string CodigoFilial { get; set; }
        [JsonIgnore]
        public int? OidUsuario { get; set; }
        [JsonIgnore]
        public int? OidFilialUsuario { get; set; }
    }

    public class DeletarFiliaisOferta
    {
        /// <summary>
        /// Exceptions from any step, including SingleOrDefault finding several items, are rolled
        /// back and turned into an error result by ObterResultadoOperacaoParaExcecao.
        /// </summary>
        public ResultadoOperacao<GenericDeletarOutput> Executar(DeletarFiliaisOfertaInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));
                // The transaction starts before validation, so the checks and the deletion share
                // it.
                transactionContext.BeginTransaction(dbContext);
                var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

                // Failed validation becomes error E000A, with the pipeline's message substituted
                // for %mensagem.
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
                // An error status from either branch, including a failed log write, rolls back the
                // deletion.
                if (resultado.Status == StatusOperacao.ERRO)
                    transactionContext.Rollback();
                else
                    transactionContext.Commit();
                return resultado;
            }
            catch (Exception ex)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<GenericDeletarOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<DeletarFiliaisOfertaInput> _ExecutarValidacoes(DeletarFiliaisOfertaInput filtros, EnterpriseDBContext dbContext)
        {
            // FirstOrDefault yields 0 for an unknown branch code, so the item query below finds
            // nothing unless an item has OidPessoa 0, and the branch-not-found rule fails.
            var oidFilial = dbContext.Filiais.Where(i => i.CodigoFilial == filtros.CodigoFilial).Select(i => i.Oid).FirstOrDefault();
            // The description is the prefix plus the offer id, e.g. offer 42 gives ##OFERTA##42,
            // the same description the finally block of _ContinuarAposValidacoes removes.
            var existeChaveUnica = dbContext.ChavesUnicas
                .Any(x => x.Descricao == "##OFERTA##" + filtros.OidOferta);
            var itensAutorizadosAssociados = dbContext.ItensAutorizados.Where(x => x.OidItem == filtros.OidOferta && x.OidPessoa == oidFilial).ToList();
            var existeProdutoAssociadoOferta = dbContext.ProdutosPromocao.Any(x => x.OidPromocao == filtros.OidOferta);

            return new PipelineValidacoes<DeletarFiliaisOfertaInput>(filtros)
              .Adicionar(_ =>
                dbContext.Promocoes.Any(x => x.Oid == filtros.OidOferta),
                $"Oferta não cadastrada")
              .Adicionar(_ =>
                itensAutorizadosAssociados.Count > 0,
                $"Filial [{filtros.CodigoFilial}] não encontrada para esta oferta.")
              .Adicionar(_ =>
                 !existeProdutoAssociadoOferta || dbContext.ItensAutorizados.Where(x => x.OidItem == filtros.OidOferta).ToList().Count != 1,
                 $"Não é permitido excluir TODAS as filiais de oferta que tem produtos associado.")
              .Adicionar(_ =>
                !existeChaveUnica,
                $"Oferta em uso por outro usuário.")
              .Executar();
        }

        public ResultadoOperacao<GenericDeletarOutput> _ContinuarAposValidacoes(DeletarFiliaisOfertaInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            ChaveUnica chaveUnica = dbContext.ChavesUnicas.Where(i => i.Descricao == "##OFERTA##" + filtros.OidOferta + "").SingleOrDefault();
            try
            {
                // Creates the ##OFERTA## key for this offer so it shows as in use; the callback
                // returns the current value unchanged on every attempt.
                new GerarChaveUnica().Executar<int>(filtros.OidOferta, "##OFERTA##", dbContext, (valorAtual, numeroTentativas) => valorAtual);
                var oferta = dbContext.Promocoes.Find(filtros.OidOferta);
                var oidFilial = dbContext.Filiais.Where(i => i.CodigoFilial == filtros.CodigoFilial).Select(i => i.Oid).FirstOrDefault();
                // Validation required at least one matching item; SingleOrDefault throws if there
                // are several.
                var itemAutorizado = dbContext.ItensAutorizados.Where(x => x.OidItem == filtros.OidOferta && x.OidPessoa == oidFilial).SingleOrDefault();
                dbContext.Remove(itemAutorizado);
                dbContext.SaveChanges();
                // The name is cut to its first 100 characters for the log text; a null name stays
                // null.
                var nomeOferta = oferta.Nome?.Length > 100 ? oferta.Nome.Substring(0, 100) : oferta.Nome;
                var gravarLogOperacaoResultado = new GravarLogOperacao().Executar(new GravarLogOperacaoInput
                {
                    Tipo = Operacao.EXCLUSAO,
                    Historico = $"Excluída a Filial [{filtros.CodigoFilial}] de [{nomeOferta}] - {oferta.Inicio:dd/MM/yyyy} {oferta.HorarioInicio} a {oferta.Termino:dd/MM/yyyy} {oferta.HorarioTermino} V:{ObterVersao._()}",
                    HistoricoAlteracao = "",
                    Filial = dbContext.Filiais.Find(filtros.OidFilialUsuario)?.CodigoFilial,
                    UsuarioOid = filtros.OidUsuario,
                    Opcao = $"API Enterprise - DELETE - Ofertas/{filtros.OidOferta}/filiais/{filtros.CodigoFilial}",
                    Arquivo = "PROMOCAOPLA",
                }, dbContext, transactionContext);

                // The log write's status and error become the result; Excluido is set only on
                // success, and an error status makes Executar roll back the removal.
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
                // Runs whether the body returned or threw; the key is looked up and removed
                // through a separate context from ObterNovo and saved there, and nothing is
                // removed when no key is found.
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
