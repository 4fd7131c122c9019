/*
 * Updates an e-commerce brand's code, catalog code and name inside a transaction. Executar opens
 * the transaction and runs _ExecutarValidacoes. It calls _ContinuarAposValidacoes only when
 * validation passes, then commits. A validation failure is returned as an E000A error, and any
 * exception rolls back and is mapped by ObterResultadoOperacaoParaExcecao. The brand lookup
 * _ObterMarca is an instance field used by both validation and update, so both steps read the
 * brand through the same (id, dbContext) keyed wrapper.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Npgsql;

namespace Enterprise.UseCases.MarcaECommerce;

public class AtualizarMarcaECommerce
{
    /// <summary>
    /// Brand lookup by Id, wrapped by MemoizeOneArgument and keyed on the (id, dbContext) tuple.
    /// SingleOrDefault yields null when no row matches and throws if more than one does; that
    /// exception reaches the rollback in Executar.
    /// </summary>
    private Func<(int id, EnterpriseDBContext dbContext), Models.MarcaECommerce?>
        _ObterMarca = new MemoizeOneArgument<(int id, EnterpriseDBContext dbContext), Models.MarcaECommerce?>(
            input =>
            {
                return input.dbContext.MarcasECommerce
                    .Where(x => x.Id == input.id)
                    .SingleOrDefault();
            })
            .Memoize();

    public ResultadoOperacao<AtualizarMarcaECommerceOutput> Executar(
        int id,
        AtualizarMarcaECommerceInput dados,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext)
    {
        try
        {
            Log log = new("#Marcas");

            {
                // A record's generated ToString lists every public property, so the whole input is
                // written to the debug log.
                log.Debug($"{dados}");
            }

            // The transaction starts before validation so the reads and the later SaveChanges
            // share it. A failed validation still commits, but nothing has been written by then.
            transactionContext.BeginTransaction(dbContext);

            ResultadoValidacao<AtualizarMarcaECommerceInput> validacoes = _ExecutarValidacoes(id, dados, dbContext);

            ResultadoOperacao<AtualizarMarcaECommerceOutput> resultado;

            if (validacoes.DadosValidos)
            {
                resultado = _ContinuarAposValidacoes(id, dados, dbContext);
            }
            else
            {
                resultado = new ResultadoOperacao<AtualizarMarcaECommerceOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                        {
                            { "%mensagem", validacoes.Mensagem }
                        })
                    }
                };
            }

            transactionContext.Commit();

            return resultado;
        }
        catch (Exception ex)
        {
            transactionContext.Rollback();

            return ObterResultadoOperacaoParaExcecao<AtualizarMarcaECommerceOutput>.Obter(ex);
        }
    }

    public ResultadoValidacao<AtualizarMarcaECommerceInput> _ExecutarValidacoes(
        int id,
        AtualizarMarcaECommerceInput dados,
        EnterpriseDBContext dbContext)
    {
        Func<PlataformaECommerce?> ObterPlataformaECommerce =
            new MemoizeNoArguments<PlataformaECommerce?>(() =>
                dbContext.PlataformasECommerce
                    .Where(x => x.Oid == dados.OidPlataforma)
                    .SingleOrDefault())
                .Memoize();

        var validacoes = new PipelineValidacoes<AtualizarMarcaECommerceInput>(dados);

        // Later rules dereference the platform and the brand with !, so they depend on the
        // existence rules before them having passed. The last rule rejects a request whose
        // OidPlataforma differs from the brand's own platform.
        validacoes = validacoes
            .Adicionar(_ => id > 0,
                "O ID deve ser maior 0.")
            .Adicionar(_ => dados.OidPlataforma > 7,
                "É obrigatório informar o OidPlataforma.")
            .Adicionar(_ => ObterPlataformaECommerce() is not null,
                _ => $"Plataforma ECommerce não encontrada para o OidPlataforma ({dados.OidPlataforma}) informado.")
            .Adicionar(_ => !ObterPlataformaECommerce()!.Desativado!.Value,
                _ => $"A Plataforma ECommerce de Oid ({dados.OidPlataforma}) está desativada.")
            .Adicionar(_ => _ObterMarca((id, dbContext)) is not null,
                _ => $"Marca não encontrada para o ID [{id}].")
            .Adicionar(_ => _ObterMarca((id, dbContext))!.PlataformaECommerceOid == dados.OidPlataforma,
                _ => $"O Oid da plataforma informado [{dados.OidPlataforma}] " +
                     $"difere do Oid plataforma da marca [{_ObterMarca((id, dbContext))!.PlataformaECommerceOid}].");

        return validacoes.Executar();
    }

    private ResultadoOperacao<AtualizarMarcaECommerceOutput> _ContinuarAposValidacoes(
        int id,
        AtualizarMarcaECommerceInput dados,
        EnterpriseDBContext dbContext)
    {
        Models.MarcaECommerce? marca = _ObterMarca((id, dbContext));

        // A field is replaced only when a usable value arrives. For example, Codigo = null gives
        // GetValueOrDefault() = 0, so the stored code stays; 0 or a negative value also keeps it.
        // A Nome that is null or whitespace keeps the stored name.
        marca!.Codigo = dados.Codigo.GetValueOrDefault() > 0 ? dados.Codigo!.Value : marca.Codigo;
        marca!.CodigoCatalogo = dados.CodigoCatalogo.GetValueOrDefault() > 0 ? dados.CodigoCatalogo!.Value : marca.CodigoCatalogo;
        marca!.Nome = !string.IsNullOrWhiteSpace(dados.Nome) ? dados.Nome! : marca.Nome;

        // The brand's platform is never changed here. SaveChanges writes inside the transaction
        // opened by Executar, which then commits it.
        dbContext.Update(marca);
        dbContext.SaveChanges();

        return new ResultadoOperacao<AtualizarMarcaECommerceOutput>
        {
            Resultado = new AtualizarMarcaECommerceOutput
            {
                MarcaECommerce = marca
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }
}

/// <summary>
/// Success payload exposing the updated brand entity as a public field.
/// </summary>
public record AtualizarMarcaECommerceOutput
{
    public Models.MarcaECommerce MarcaECommerce = null!;
}
