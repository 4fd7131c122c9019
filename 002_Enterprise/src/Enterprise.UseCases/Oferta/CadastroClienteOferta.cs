/*
 * Links a list of registered clients to an existing offer inside one transaction and returns the
 * new links with each client's CPF/CNPJ and name. Executar begins the transaction, runs
 * _ExecutarValidacoes and calls _ContinuarAposValidacoes only when every rule holds, then commits
 * unless the status is ERRO; any exception rolls back and becomes an error result. The
 * continuation rejects the call when a ChavesUnicas row described as "##OFERTA##" plus the offer
 * id exists, otherwise creates that key through GerarChaveUnica, inserts the PromocaoCliente rows,
 * writes an operation log and deletes the key in a finally block through a context from ObterNovo.
 */
using Microsoft.EntityFrameworkCore;

using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.DB.TransactionContext;
using System.Text.Json.Serialization;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Oferta.Contratos;

namespace Enterprise.UseCases.Oferta
{
    public record CadastroClienteOfertaInput
    {
        [JsonIgnore]
        public int OidOferta { get; set; }
        [JsonIgnore]
        public int? OidUsuario { get; set; }
        [JsonIgnore]
        public int? OidFilialUsuario { get; set; }
        
        /// <summary>
        /// Each entry must equal the ToString of a registered client Id, because validation
        /// compares strings: "12" matches Id 12 but "012" does not.
        /// </summary>
        public List<string> Clientes { get; set; }
    }

    public class CadastroClienteOferta
    {

        public ResultadoOperacao<ListaPromocaoClienteOutput> Executar(CadastroClienteOfertaInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {

                // Five-minute timeout for every command this call runs on dbContext, including the
                // per-client lookups in validation.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

                // The transaction starts before validation, so the checks, inserts and log write
                // share the transaction that this method later commits or rolls back.
                transactionContext.BeginTransaction(dbContext);

                var validacao = _ExecutarValidacoes(input, dbContext);

                ResultadoOperacao<ListaPromocaoClienteOutput> resultadoOperacao;

                if (validacao.DadosValidos)
                {
                    resultadoOperacao = _ContinuarAposValidacoes(input, dbContext, transactionContext);
                }
                else
                {
                    // A validation failure becomes error E000A, with the pipeline message
                    // substituted for the %mensagem placeholder.
                    resultadoOperacao = new ResultadoOperacao<ListaPromocaoClienteOutput>();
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

                // ERRO from validation, the key check or the log write rolls back any inserted
                // links; any other status commits.
                if (resultadoOperacao.Status == StatusOperacao.ERRO)
                    transactionContext.Rollback();
                else
                    transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                // Exceptions, such as a failed SaveChanges or SingleOrDefault finding several key
                // rows, roll back and are returned as an error result instead of propagating.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<ListaPromocaoClienteOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<CadastroClienteOfertaInput> _ExecutarValidacoes(CadastroClienteOfertaInput input, EnterpriseDBContext dbContext)
        {
            // These lookups run eagerly, before the pipeline is built, so their results and the
            // client lists embedded in the messages are fixed here; a null Clientes counts as
            // empty and is rejected by the second rule.
            var existeRegstroComVendaIdentificada = dbContext.Promocoes.Where(x => x.Oid == input.OidOferta && x.VendaIdentificada == 1).Any();
            // One query per client string: with ["12","abc"] and only client 12 registered, this
            // list is ["abc"] and the message reads "Cliente(s) [abc] não cadastrado(s).".
            var clientesNaoCadastrados = (input.Clientes ?? new List<string>()).Where(cliente => {
                return !dbContext.ClientesCadastrados.Where(x => x.Id.ToString() == cliente).Any();
            }).ToList();
            // Collects clients already linked to this offer, so resubmitting an existing link
            // fails validation instead of being inserted twice.
            var clientesNaoCadastradosNaOferta = (input.Clientes ?? new List<string>()).Where(cliente => {
                return dbContext.PromocoesCliente.Where(x => x.OidPromocao == input.OidOferta && x.OidCliente.ToString() == cliente).Any();
            }).ToList();
            
            return new PipelineValidacoes<CadastroClienteOfertaInput>(input)
            .Adicionar(_ => dbContext.Promocoes.Where(p => p.Oid == input.OidOferta).Any(), "Oferta não cadastrada")
            .Adicionar(_ => input.Clientes != null && input.Clientes.Count > 0, "Obrigatório informar Clientes.")
            .Adicionar(_ => !existeRegstroComVendaIdentificada, "Não é permitido informar cliente para oferta configurada apenas para venda identificada.")
            .Adicionar(_ => clientesNaoCadastrados.Count == 0, $"Cliente(s) [{string.Join(",", clientesNaoCadastrados)}] não cadastrado(s).")
            .Adicionar(_ => clientesNaoCadastradosNaOferta.Count == 0, $"Cliente(s) [{string.Join(",", clientesNaoCadastradosNaOferta)}] já faz(em) parte da oferta.")
            .Executar();
        }

        public ResultadoOperacao<ListaPromocaoClienteOutput> _ContinuarAposValidacoes(CadastroClienteOfertaInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // SingleOrDefault returns the one matching key or throws when several rows share this
            // description, which ends in Executar's catch.
            var chavesUnicasExistentes = dbContext.ChavesUnicas.Where(i => i.Descricao == $"##OFERTA##{input.OidOferta}");
            if (chavesUnicasExistentes != null && chavesUnicasExistentes.SingleOrDefault() != null)
            {
                // Returning before the try means the finally block does not run, so a key held by
                // another operation stays in place.
                return new ResultadoOperacao<ListaPromocaoClienteOutput>()
                {
                    Resultado = null,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = $"Oferta [{input.OidOferta}] já em uso.",
                    },
                    Status = StatusOperacao.ERRO
                };
            }

            try
            {
                // Creates the key for this offer before any change, using the prefix and offer id
                // that the lookup above and the finally block build into the description; the
                // callback returns the current value unchanged.
                new Enterprise.DB.Utils.GerarChaveUnica().Executar(
                    input.OidOferta,
                    "##OFERTA##",
                    dbContext,
                    (
                        (valorAtual, numeroTentativas) => valorAtual
                    )
                );

                var promocao = dbContext.Promocoes.Find(input.OidOferta);
                var promocoesClientes = new List<Models.PromocaoCliente> {};

                // Validation guaranteed Clientes is non-empty and each entry equals a registered
                // Id's string form, so int.Parse succeeds.
                foreach (var cliente in input.Clientes)
                {
                    var promocaoClienteCadastrar = new Models.PromocaoCliente {
                        OidCliente = int.Parse(cliente),
                        OidPromocao = input.OidOferta
                    };

                    promocoesClientes.Add(promocaoClienteCadastrar);

                    dbContext.Add(promocaoClienteCadastrar);
                }

                // A single SaveChanges inserts all links; the ClienteCadastrado references are
                // then loaded one query per link to fill CPFCNPJ and Nome in the output.
                dbContext.SaveChanges();

                promocoesClientes.ForEach((promocaoCliente) => {
                    dbContext.Entry(promocaoCliente).Reference(p => p.ClienteCadastrado).Load();
                });

                // Bounds the log text: a 130-character offer name becomes its first 100
                // characters, shorter names pass unchanged.
                var promocaoname = promocao.Nome.Length > 100 ? promocao.Nome.Substring(0, 100) : promocao.Nome;

                var resultadoGravarLogOperacao = new GravarLogOperacao().Executar(new GravarLogOperacaoInput
                {
                    Tipo = Operacao.ATUALIZACAO,
                    Historico = $"Alteração [{promocaoname}] - {promocao.Inicio:dd/MM/yyyy} {promocao.HorarioInicio} a {promocao.Termino:dd/MM/yyyy} {promocao.HorarioTermino} V:{ObterVersao._()}",
                    HistoricoAlteracao = $"Inclusão dos clientes [{string.Join(",", input.Clientes)}]",
                    Filial = dbContext.Filiais.Find(input.OidFilialUsuario)?.CodigoFilial,

                    UsuarioOid = input.OidUsuario,
                    Opcao = $"API Enterprise - POST - Ofertas/{input.OidOferta}/clientes",
                    Arquivo = "PROMOCAOPLA",
                }, dbContext, transactionContext);

                var _promocoesClientes = promocoesClientes.Select((promocaoCliente) => {
                    return new DadosPromocaoClienteOutput {
                        PromocaoCliente = promocaoCliente,
                        CPFCNPJ = promocaoCliente.ClienteCadastrado?.CPFCNPJ,
                        NomeCliente = promocaoCliente.ClienteCadastrado?.Nome
                    };
                }).ToList();

                // Resultado is filled only when the log write succeeds; otherwise the log's status
                // and error are returned and Executar rolls back the inserted links.
                return new ResultadoOperacao<ListaPromocaoClienteOutput>
                {
                    Resultado = (resultadoGravarLogOperacao.Status == StatusOperacao.SUCESSO) ? new ListaPromocaoClienteOutput {
                        Promocao = promocao,
                        ListaPromocoesClientes = _promocoesClientes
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
                // Runs after both a return and an exception from the try, deleting the key through
                // a separate context from ObterNovo; when no row is found nothing is saved.
                using (var il = dbContext.ObterNovo())
                {
                    var insertLock = il.ChavesUnicas.Where(i => i.Descricao == $"##OFERTA##{input.OidOferta}").SingleOrDefault();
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
