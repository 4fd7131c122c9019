/*
 * Removes one client from an offer inside a transaction and logs the removal. Executar begins the
 * transaction, runs _ExecutarValidacoes, calls _ContinuarAposValidacoes only when every rule
 * holds, then commits unless the status is ERRO; exceptions roll back and become an error result.
 * Validation fails when a ChavesUnicas row described as "##OFERTA##" plus the offer id exists; the
 * continuation creates that key through GerarChaveUnica, deletes the PromocaoCliente row, writes
 * the log and removes the key in a finally block through a context from ObterNovo.
 */
using Microsoft.EntityFrameworkCore;

using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.DB.TransactionContext;
using System.Text.Json.Serialization;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Produto.Contratos;

namespace Enterprise.UseCases.Oferta
{
    public class DeletarClienteOferta
    {
        public ResultadoOperacao<GenericDeletarOutput> Executar(DeletarClienteOfertaInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {

                // Five-minute timeout for every command this call runs on dbContext.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

                transactionContext.BeginTransaction(dbContext);

                var validacao = _ExecutarValidacoes(filtros, dbContext);

                ResultadoOperacao<GenericDeletarOutput> resultadoOperacao;

                if (validacao.DadosValidos)
                {
                    resultadoOperacao = _ContinuarAposValidacoes(filtros, dbContext, transactionContext);
                }
                else
                {
                    resultadoOperacao = new ResultadoOperacao<GenericDeletarOutput>();
                    resultadoOperacao.Resultado = null;
                    resultadoOperacao.Status = StatusOperacao.ERRO;
                    resultadoOperacao.Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> {
                            { "%mensagem", validacao.Mensagem }
                        })
                    };
                }

                // ERRO from validation or the log write rolls back the deletion; any other status
                // commits it.
                if (resultadoOperacao.Status == StatusOperacao.ERRO)
                    transactionContext.Rollback();
                else
                    transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<GenericDeletarOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<DeletarClienteOfertaInput> _ExecutarValidacoes(DeletarClienteOfertaInput filtros, EnterpriseDBContext dbContext)
        {
            // Both lookups run eagerly before the pipeline is built, so the link and key state are
            // read once, at this point.
            var existeClienteCadastrado = dbContext.PromocoesCliente.Any(i => i.OidPromocao == filtros.OidOferta && i.OidCliente == filtros.OidCliente);
            var existeChaveUnica = dbContext.ChavesUnicas.Any(x => x.Descricao == $"##OFERTA##{filtros.OidOferta}");

            return new PipelineValidacoes<DeletarClienteOfertaInput>(filtros)
                .Adicionar(_ => dbContext.Promocoes.Any(x => x.Oid == filtros.OidOferta), "Oferta não cadastrada.")
                .Adicionar(_ => existeClienteCadastrado, $"Cliente [{filtros.OidCliente}] não encontrada para esta oferta.")
                .Adicionar(_ => !existeChaveUnica, "Oferta em uso por outro usuário.")
                .Executar();
        }

        public ResultadoOperacao<GenericDeletarOutput> _ContinuarAposValidacoes(DeletarClienteOfertaInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // Creates the key from the same prefix and offer id that validation checked and
                // the finally block deletes.
                new Enterprise.DB.Utils.GerarChaveUnica().Executar(
                    filtros.OidOferta,
                    "##OFERTA##",
                    dbContext,
                    ((valorAtual, numeroTentativas) => valorAtual)
                );

                var promocao = dbContext.Promocoes.Find(filtros.OidOferta);
                // Validation confirmed the link exists; SingleOrDefault throws if several rows
                // match the pair, which Executar turns into an error result after rolling back.
                var promocaoCliente = dbContext.PromocoesCliente.Where(i => i.OidPromocao == filtros.OidOferta && i.OidCliente == filtros.OidCliente).SingleOrDefault();

                dbContext.Remove(promocaoCliente);
                dbContext.SaveChanges();

                // Bounds the log text: an offer name longer than 100 characters is cut to its
                // first 100.
                var promocaoname = promocao.Nome.Length > 100 ? promocao.Nome.Substring(0, 100) : promocao.Nome;

                var resultadoGravarLogOperacao = new GravarLogOperacao().Executar(new GravarLogOperacaoInput
                {
                    Tipo = Operacao.EXCLUSAO,
                    Historico = $"Excluída o Cliente [{filtros.OidCliente}] de [{promocaoname}] - {promocao.Inicio:dd/MM/yyyy} {promocao.HorarioInicio} a {promocao.Termino:dd/MM/yyyy} {promocao.HorarioTermino} V:{ObterVersao._()}",
                    HistoricoAlteracao = "",
                    Filial = dbContext.Filiais.Find(filtros.OidFilialUsuario)?.CodigoFilial,
                    UsuarioOid = filtros.OidUsuario,
                    Opcao = $"API Enterprise - DELETE - Ofertas/{filtros.OidOferta}/clientes/{filtros.OidCliente}",
                    Arquivo = "PROMOCAOPLA",
                }, dbContext, transactionContext);

                // Excluido is returned only when the log write succeeds; otherwise the log's
                // status and error are passed on and Executar rolls back the deletion.
                return new ResultadoOperacao<GenericDeletarOutput>
                {
                    Resultado = (resultadoGravarLogOperacao.Status == StatusOperacao.SUCESSO) ? new GenericDeletarOutput {
                        Excluido = true
                    } : null,
                    Erro = resultadoGravarLogOperacao.Erro,
                    Status = resultadoGravarLogOperacao.Status
                };
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs whether the try returns or throws, deleting the key through a separate
                // context from ObterNovo; when no row is found nothing is saved.
                using (var il = dbContext.ObterNovo())
                {
                    var insertLock = il.ChavesUnicas.Where(i => i.Descricao == $"##OFERTA##{filtros.OidOferta}").SingleOrDefault();
                    if (insertLock != null)
                    {
                        il.Remove(insertLock);
                        il.SaveChanges();
                    }
                }
            }
        }
    }
}
