/*
 * Links a list of payment forms to an existing offer by inserting one PromocaoPlano row per form
 * inside a transaction. Executar opens the transaction and runs _ExecutarValidacoes, calls
 * _ContinuarAposValidacoes only on valid input, then commits or rolls back based on the returned
 * status. _ContinuarAposValidacoes guards the offer with a ChavesUnicas marker built from the
 * offer id, hands row creation to _GerarPromocao and writes an operation log. It removes the
 * marker in a finally block through a separate context. Any exception becomes an error result and
 * rolls the transaction back.
 */
namespace Enterprise.UseCases.Oferta;
using Models;
using Microsoft.EntityFrameworkCore;
using System.Text.Json.Serialization;

public class CadastrarFormasDePagamentoOferta : ICadastrarFormasDePagamentoOferta
{
    private readonly Logging.Log log = new Logging.Log(nameof(CadastrarFormasDePagamentoOferta));
    /// <summary>
    /// Adds four checks: the offer exists, the list is not empty, every id exists in FormasDePagar,
    /// and none is already linked. The message strings are interpolated when the chain is built, so
    /// the missing-id and already-linked queries run at that point even if their checks are never
    /// reached.
    /// </summary>
    public Validacoes.ResultadoValidacao<CadastrarFormasDePagamentoOfertaInput> _ExecutarValidacoes(CadastrarFormasDePagamentoOfertaInput dados,
        DB.EnterpriseDBContext dbContext)
    {
        // Returns the ids from the list that already have a PromocoesPlano row for this offer,
        // issuing one Any query per id; for example, ids [3, 5] with only 5 linked gives [5].
        Func<List<int>, int, List<int>> existeOfertaFormasPagamento = (listaOidsFormaPagamento, oidOferta) =>
        {
            // Consistir se registros já esta em uso.
            return listaOidsFormaPagamento
                .Where(f =>
                    dbContext.PromocoesPlano.Any(x => x.OidPlanoPagamento == f && x.OidPromocao == oidOferta))
                .Select(f => f).ToList();
        };

        return new Validacoes.PipelineValidacoes<CadastrarFormasDePagamentoOfertaInput>(dados)
        // Validar se a oferta existe
        .Adicionar(_ => dbContext.Promocoes.Find(dados.OidOferta) != null, $"Oferta não cadastrada.")
        // Validar se foi informada alguma forma de pagamento
        .Adicionar(_ => dados.FormasPagamento != null && dados.FormasPagamento.Count > 0, "Obrigatório informar Formas de Pagamento.")
        // Validar se as formas de pagamento existem
        .Adicionar(_ => dados.FormasPagamento.TrueForAll(x => dbContext.FormasDePagar.Where(f => f.Oid == x).Count() > 0),
        $"Forma(s) de Pagamento [{ (dados.FormasPagamento != null ? string.Join(", ", dados.FormasPagamento.Where(x => dbContext.FormasDePagar.Where(f => f.Oid == x).Count() == 0)) : "") }] não cadastrada(s).")
        // Validar se formas de pagamentos já estão associadas na oferta
        .Adicionar(_ => existeOfertaFormasPagamento(dados.FormasPagamento, dados.OidOferta).Count == 0,
        $"Forma(s) de Pagamento [{ (dados.FormasPagamento != null ? string.Join(", ", existeOfertaFormasPagamento(dados.FormasPagamento, dados.OidOferta)) : "") }] já faz(em) parte da oferta.")
        // Executar todas as validações
        .Executar();
    }

    /// <summary>
    /// The transaction is opened here and closed here on every path: commit on a non-ERRO status,
    /// rollback on ERRO or on any exception.
    /// </summary>
    public ResultadoOperacao<CadastrarFormasDePagamentoOfertaOutput> Executar(CadastrarFormasDePagamentoOfertaInput filtros,
        DB.EnterpriseDBContext dbContext,
        DB.TransactionContext.ITransactionContext transactionContext)
    {
        try
        {
            // Raises the command timeout to five minutes for every command on this context,
            // including the per-item queries and inserts that follow.
            dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

            transactionContext.BeginTransaction(dbContext);

            // Proteção: criar objeto de entrada para método Executar, caso ele chegue vazio
            filtros = filtros ?? new CadastrarFormasDePagamentoOfertaInput();

            // Executar etapa de validações inicial
            var validacoes = _ExecutarValidacoes(filtros, dbContext);

            // Failed validation becomes code E000A with a null Resultado, and the pipeline's
            // message is substituted for %mensagem in the text from ObterMensagemErro.
            ResultadoOperacao<CadastrarFormasDePagamentoOfertaOutput> resultado = validacoes.DadosValidos
                ? _ContinuarAposValidacoes(filtros, dbContext, transactionContext)
                : new ResultadoOperacao<CadastrarFormasDePagamentoOfertaOutput>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                        {
                            { "%mensagem", validacoes.Mensagem }
                        })
                    }
                };

            // Rollback also covers the case where the log write in _ContinuarAposValidacoes
            // reports ERRO after rows were already inserted.
            if (resultado.Status == StatusOperacao.ERRO)
                transactionContext.Rollback();
            else
                transactionContext.Commit();

            return resultado;
        }
        catch (Exception ex)
        {
            // Converts the exception into an error result; the log line uses its message and
            // prints the input through the record's generated ToString.
            var resultado = Utils.ObterResultadoOperacaoParaExcecao<CadastrarFormasDePagamentoOfertaOutput>.Obter(ex);

            log.Error($"Erro ao obter cadastrar Formas de Pagamento Oferta {filtros}: {resultado.Erro.Mensagem}");

            log.Info("Rollback transaction");
            transactionContext.Rollback();

            return resultado;
        }
    }

    /// <summary>
    /// Runs only after validation passes. A ChavesUnicas row named "##OFERTA##" plus the offer id
    /// acts as an in-use marker, and if one exists the call returns an E000A error at once. That
    /// return comes before the try, so the finally that deletes the marker does not run for it.
    /// </summary>
    public ResultadoOperacao<CadastrarFormasDePagamentoOfertaOutput> _ContinuarAposValidacoes(CadastrarFormasDePagamentoOfertaInput dados,
        DB.EnterpriseDBContext dbContext,
        DB.TransactionContext.ITransactionContext transactionContext)
    {
        // Validar se o registro já está em uso, caso esteja abortar a execução.
        var chaveUnica = dbContext.ChavesUnicas.Where(i => i.Descricao == $"##OFERTA##{dados.OidOferta}").SingleOrDefault();

        if (chaveUnica != null)
        {
            return new ResultadoOperacao<CadastrarFormasDePagamentoOfertaOutput>
            {
                Resultado = null,
                Erro = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = $"Oferta [{dados.OidOferta}] já em uso."
                },
                Status = StatusOperacao.ERRO
            };
        }

        try
        {
            // Indicar ao sistema que o registro esta em uso.
            new DB.Utils.GerarChaveUnica().Executar<int>(dados.OidOferta, "##OFERTA##", dbContext, (valorAtual, numeroTentativas) => valorAtual);

            var promocoesPlano = _GerarPromocao(dados, dbContext);

            var promocao = dbContext.Promocoes.Find(dados.OidOferta);

            // Caps the offer name at 100 characters for the log history; a 130-character name
            // keeps only its first 100.
            string nomeDaPromocao = promocao.Nome.Length > 100 ? promocao.Nome.Substring(0, 100) : promocao.Nome;

            // The outcome of this log write decides the whole result: only SUCESSO yields output,
            // and its Erro and Status are returned as they are.
            var operacao = new GravarLogOperacao().Executar(new GravarLogOperacaoInput
            {
                Tipo = Operacao.ATUALIZACAO,
                Historico = $"Alteração [{nomeDaPromocao}] - {promocao.Inicio:dd/MM/yyyy} {promocao.HorarioInicio} a {promocao.Termino:dd/MM/yyyy} {promocao.HorarioTermino} V:{Utils.ObterVersao._()}",
                HistoricoAlteracao = $"Inclusão das formas de pagamento [{String.Join(", ", dados.FormasPagamento)}]",
                Filial = dbContext.Filiais.Find(dados.OidFilialUsuario).CodigoFilial,
                UsuarioOid = dados.OidUsuario,
                Opcao = $"API Enterprise - POST - Ofertas/{dados.OidOferta}/formasDePagamento",
                Arquivo = "PROMOCAOPLA"
            }, dbContext, transactionContext);

            return new ResultadoOperacao<CadastrarFormasDePagamentoOfertaOutput>
            {
                Resultado = operacao.Status == StatusOperacao.SUCESSO ? new CadastrarFormasDePagamentoOfertaOutput()
                {
                    Promocao = promocao,
                    PromocoesPlano = promocoesPlano.Select(p => new PromocaoPlanoOutput
                    {
                        Oid = p.Oid,
                        CodigoPlanoPagamento = p.OidPlanoPagamento,
                        CodigoPromocao = p.OidPromocao,
                        CodigoTipoDocumento = p.OidTipoDocumento,
                        AplicaTaxaPadrao = p.AplicaTaxaPadrao,
                        NumeroParcelas = p.NumeroParcelas,
                        CarenciaMaxima = p.CarenciaMaxima,
                        CondicaoParcela = p.CondicaoParcela,
                        CondicaoCarencia = p.CondicaoCarencia,
                        Entrada = p.Entrada,
                        NomeFormaDePagamento = p.FormaDePagamento?.Nome
                    }).ToList(),
                } : null,
                Erro = operacao.Erro,
                Status = operacao.Status
            };
        }
        catch (Exception)
        {
            // Rethrows unchanged so Executar's handler builds the error result and rolls back.
            throw;
        }
        finally
        {
            // Runs after a success, an error result or an exception. The marker is looked up again
            // through a fresh context from ObterNovo rather than dbContext, and is deleted only if
            // found.
            using(var tmpContext = dbContext.ObterNovo(false))
            {
                // Remover indicativo de que o registro está em uso.
                chaveUnica = tmpContext.ChavesUnicas.Where(i => i.Descricao == $"##OFERTA##{dados.OidOferta}").SingleOrDefault();

                if (chaveUnica != null)
                {
                    tmpContext.Remove(chaveUnica);
                    tmpContext.SaveChanges();
                }
            }
        }
    }

    /// <summary>
    /// Inserts one row per list entry, in list order, with an Oid from GerarOidAtualOidProcedure
    /// (called once per row) and OidTipoDocumento fixed at 7. Each row is saved immediately and
    /// read back with FormaDePagamento loaded, which supplies NomeFormaDePagamento in the output.
    /// </summary>
    private List<Models.PromocaoPlano> _GerarPromocao(CadastrarFormasDePagamentoOfertaInput dados, DB.EnterpriseDBContext dbContext)
    {
        List<Models.PromocaoPlano> result = new();

        foreach (var codigoPagamento in dados.FormasPagamento)
        {
            var promocaoPlano = new Models.PromocaoPlano
            {
                Oid = new GerarOidAtualOidProcedure().Executar(dbContext),
                OidPlanoPagamento = codigoPagamento,
                OidPromocao = dados.OidOferta,
                OidTipoDocumento = 7,
                AplicaTaxaPadrao = dados.AplicaTaxaPadrao
            };

            dbContext.Add(promocaoPlano);
            dbContext.SaveChanges();

            result.Add(dbContext.PromocoesPlano.Include(p => p.FormaDePagamento).Single(p => p.Oid == promocaoPlano.Oid));
        }

        return result;
    }
}
