/*
 * Links branches, given by branch code, to an existing offer by creating one authorized-item row
 * per branch inside a transaction. Executar opens the transaction and runs _ExecutarValidacoes.
 * Only if every check passes does it call _ContinuarAposValidacoes, which takes a per-offer unique
 * key as a lock, writes the rows through _GerarItemAutorizado and records an operation log entry.
 * The transaction is committed unless the result status is ERRO or an exception occurs. A finally
 * block tries to remove the lock key through a separate context.
 */
using System.Text.Json.Serialization;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Oferta;

/// <summary>
/// The three JsonIgnore fields are not read from the request JSON, so the caller must fill them in.
/// Filiais holds branch codes matched against CodigoFilial.
/// </summary>
public record CadastrarFiliaisOfertaInput
{
    [JsonIgnore]
    public int OidUsuario { get; set; }
    [JsonIgnore]
    public int OidFilialUsuario { get; set; }
    [JsonIgnore]
    public int OidOferta { get; set; }
    public List<string> Filiais { get; init; }
}

public record CadastrarFiliaisOfertaOutput
{
    public Promocao Promocao { get; init; }
    public List<ItemAutorizado> ItensAutorizado { get; init; }
}

public class CadastrarFiliaisOferta : ICadastrarFiliaisOferta
{
    private Log log = new Log(nameof(CadastrarFiliaisOferta));

    /// <summary>
    /// Looks up the LISTA_OFERTA_POR_AREA_DE_VENDAS parameter for the user's branch, wrapped by
    /// MemoizeOneArgument keyed on the (branch oid, context) pair.
    /// </summary>
    private Func<(int OidFilialUsuario, EnterpriseDBContext DBContext), ResultadoOperacao<ObterParametroOutput>>
        _ObterParametroListaOfertaPorAreaDeVendas = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<ObterParametroOutput>>(
            input =>
            {
                var inputObterParametroLista = new ObterParametroInput() { NomeInterno = "LISTA_OFERTA_POR_AREA_DE_VENDAS", OidItem = input.Item1 };
                return new ObterParametros().Executar(inputObterParametroLista, input.Item2, true);
            }).Memoize();


    public ResultadoValidacao<CadastrarFiliaisOfertaInput> _ExecutarValidacoes(CadastrarFiliaisOfertaInput dados, EnterpriseDBContext dbContext)
    {
        var parametroListaOfertaPorAreaDeVendas = _ObterParametroListaOfertaPorAreaDeVendas((dados.OidFilialUsuario, dbContext));

        // Returns the codes whose branch already has an ItemAutorizado row for this offer. For
        // example, codes ["01","02"] where only 02 is already linked give ["02"].
        Func<List<string>, int, List<string>> existeOfertaFilial = (listaCodigoFilial, oidOferta) =>
        {
            var filiaisBd = dbContext.Filiais.Where(f => listaCodigoFilial.Contains(f.CodigoFilial)).ToList();
            return filiaisBd.Where(f => dbContext.ItensAutorizados.Any(x => x.OidPessoa == f.Oid && x.OidItem == oidOferta)).Select(f => f.CodigoFilial).ToList();
        };

        // Checks, in order, that the area-of-sales parameter is not "S" (a null value counts as
        // off), that the offer exists, that at least one branch is given, that every code exists
        // and that none is already linked. The interpolated messages are evaluated when Adicionar
        // is called, so their queries run as the pipeline is built.
        return new PipelineValidacoes<CadastrarFiliaisOfertaInput>(dados)
            .Adicionar(
                _ => parametroListaOfertaPorAreaDeVendas.Resultado?.Valor?.Trim() != "S",
                "O parâmetro [Utiliza lista de oferta por área de vendas] está ligado. Operação não permitida."
            )
           .Adicionar(
                _ => dbContext.Promocoes.Find(dados.OidOferta) != null,
                "Oferta não cadastrada."
            )
           .Adicionar(
                _ => dados.Filiais != null && dados.Filiais.Count > 0,
                "Obrigatório informar filial."
            ).Adicionar(
                _ => dados.Filiais.TrueForAll(x => dbContext.Filiais.Where(f => f.CodigoFilial == x).Count() > 0),
                $"Filial(ais) [{(dados.Filiais != null ? string.Join(", ", dados.Filiais.Where(x => dbContext.Filiais.Where(f => f.CodigoFilial == x).Count() == 0)) : "")}] não cadastrada(s)."
            ).Adicionar(
                _ => existeOfertaFilial(dados.Filiais, dados.OidOferta).Count == 0,
                $"Filial(ais) [{(dados.Filiais != null ? string.Join(", ", existeOfertaFilial(dados.Filiais, dados.OidOferta)) : "")}] já faz(em) parte da oferta."
            ).Executar();
    }
    public ResultadoOperacao<CadastrarFiliaisOfertaOutput> Executar(CadastrarFiliaisOfertaInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            // The timeout and transaction are set up before validation, so the validation queries
            // also run inside this transaction.
            dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));
            transactionContext.BeginTransaction(dbContext);
            filtros ??= new CadastrarFiliaisOfertaInput();

            ResultadoValidacao<CadastrarFiliaisOfertaInput> validacao = _ExecutarValidacoes(filtros, dbContext);

            ResultadoOperacao<CadastrarFiliaisOfertaOutput> resultado;
            if (validacao.DadosValidos)
            {
                resultado = _ContinuarAposValidacoes(filtros, dbContext, transactionContext);
            }
            else
            {
                // A failed validation becomes error E000A, with validacao.Mensagem substituted for
                // %mensagem.
                resultado = new()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacao.Mensagem } })
                    }
                };
            }

            // An ERRO result from validation, from the lock check or from the log write undoes any
            // rows inserted so far.
            if (resultado.Status == StatusOperacao.ERRO)
                transactionContext.Rollback();
            else
                transactionContext.Commit();
            return resultado;
        }
        catch (Exception e)
        {
            // Exceptions, including those rethrown from _ContinuarAposValidacoes, are turned into
            // an error result after rolling back, rather than propagating.
            var resultadoErro = ObterResultadoOperacaoParaExcecao<CadastrarFiliaisOfertaOutput>.Obter(e);

            log.Error($"Erro ao obter cadastrar filial oferta {filtros}: {resultadoErro.Erro.Mensagem}");

            log.Info($"Rollback transaction");
            transactionContext.Rollback();

            return resultadoErro;
        }
    }


    public ResultadoOperacao<CadastrarFiliaisOfertaOutput> _ContinuarAposValidacoes(CadastrarFiliaisOfertaInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        // The key "##OFERTA##" plus the offer oid acts as a lock: offer 15 uses "##OFERTA##15",
        // and an existing row means the offer is already in use.
        var chaveOferta = dbContext.ChavesUnicas.Find("##OFERTA##" + dados.OidOferta);
        if (chaveOferta != null)
        {
            return new ResultadoOperacao<CadastrarFiliaisOfertaOutput>
            {
                Resultado = null,
                Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = $"Oferta [{dados.OidOferta}] já em uso." },
                Status = StatusOperacao.ERRO
            };
        }

        try
        {
            new GerarChaveUnica()
            .Executar<int>(dados.OidOferta,
                            "##OFERTA##",
                            dbContext,
                            (valorAtual, _) => valorAtual);


            var listaItemAutorizado = _GerarItemAutorizado(dados, dbContext);

            var promocao = dbContext.Promocoes.Find(dados.OidOferta);
            // The log history keeps at most 100 characters of the name, so a 130-character name is
            // cut to its first 100.
            var nomeOfertaGravar = promocao.Nome.Length > 100 ? promocao.Nome.Substring(0, 100) : promocao.Nome;

            ResultadoOperacao<bool> resultadoLogOperacao = new GravarLogOperacao().Executar(
                       new GravarLogOperacaoInput
                       {
                           Tipo = Operacao.ATUALIZACAO,
                           Historico = $"Alteração [{nomeOfertaGravar}] - {promocao.Inicio:dd/MM/yyyy} {promocao.HorarioInicio} a {promocao.Termino:dd/MM/yyyy} {promocao.HorarioTermino} V:{ObterVersao._()}",
                           HistoricoAlteracao = $"Inclusão das filiais [{string.Join(", ", dados.Filiais)}]",
                           Filial = dbContext.Filiais.Find(dados.OidFilialUsuario)?.CodigoFilial,
                           UsuarioOid = dados.OidUsuario,
                           Opcao = $"API Enterprise - POST - Ofertas/{dados.OidOferta}/filiais",
                           Arquivo = "PROMOCAO"
                       },
                       dbContext,
                       transactionContext
                   );


            // The output is set only if the log write did not fail. Its Erro and Status are copied
            // here, so a log failure makes Executar roll back the new rows.
            return new ResultadoOperacao<CadastrarFiliaisOfertaOutput>
            {
                Resultado = resultadoLogOperacao.Status != StatusOperacao.ERRO ? new CadastrarFiliaisOfertaOutput
                {
                    Promocao = promocao,
                    ItensAutorizado = listaItemAutorizado
                } : null,
                Erro = resultadoLogOperacao.Erro,
                Status = resultadoLogOperacao.Status
            };
        }
        catch (Exception)
        {
            // Rethrows unchanged; the finally block still runs its key cleanup, and Executar's
            // catch handles the exception.
            throw;
        }
        finally
        {
            // Cleanup uses a fresh context from ObterNovo with its own SaveChanges, separate from
            // dbContext. SingleOrDefault throws if more than one key row matches the description.
            using (var dbBaseLimpeza = dbContext.ObterNovo())
            {
                chaveOferta = dbBaseLimpeza.ChavesUnicas.Where(i => i.Descricao == "##OFERTA##" + dados.OidOferta).SingleOrDefault();
                if (chaveOferta != null)
                {
                    dbBaseLimpeza.Remove(chaveOferta);
                    dbBaseLimpeza.SaveChanges();
                }
            }
        }
    }

    /// <summary>
    /// Inserts one ItemAutorizado per branch code in input order and saves each one immediately, so
    /// codes ["01","02"] give two rows and two SaveChanges calls. OidPessoa would be 0 for an
    /// unknown code, but validation rejects such codes first.
    /// </summary>
    private List<ItemAutorizado> _GerarItemAutorizado(CadastrarFiliaisOfertaInput dados, EnterpriseDBContext dbContext)
    {
        var listaItemAutorizado = new List<ItemAutorizado>();
        foreach (var filial in dados.Filiais)
        {
            ItemAutorizado itemAutorizado = new()
            {
                Oid = new GerarOidAtualOidProcedure().Executar(dbContext),
                OidPessoa = dbContext.Filiais.Where(f => f.CodigoFilial == filial).Select(f => f.Oid).FirstOrDefault(),
                OidItem = dados.OidOferta,
                OidAprovadoPor = 7,
                OidCanceladoPor = 7
            };

            dbContext.Add(itemAutorizado);
            dbContext.SaveChanges();

            listaItemAutorizado.Add(itemAutorizado);
        }
        return listaItemAutorizado;
    }
}
