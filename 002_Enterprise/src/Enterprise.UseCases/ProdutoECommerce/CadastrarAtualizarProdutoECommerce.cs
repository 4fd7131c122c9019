/*
 * Creates or updates an e-commerce product inside one transaction: Executar opens it, runs
 * _ExecutarValidacoes and, only when every rule passes, _ContinuarAposValidacoes, then commits; an
 * exception anywhere rolls back and becomes an error result. An id greater than zero selects the
 * update path, and anything else selects the insert path. Insert builds the product, its category
 * links and, for products without variation, a single SKU, taking new ids from a numbering seed.
 * Update overwrites only the fields the input supplies and reconciles the categories. The
 * validation rules and the write steps call the same memoized lookup fields with the same (key,
 * dbContext) tuples.
 */
namespace Enterprise.UseCases.ProdutoECommerce;

using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.UseCases.Semente;
using Enterprise.Utils;
using static Enterprise.Utils.Constantes;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.ProdutoECommerce.Conversores;

/// <summary>
/// Cadastra ou Atualiza um Produto e-Commerce
/// </summary>
public class CadastrarAtualizarProdutoECommerce
{
    #region Atributos

    /// <summary>
    /// Maps the id to the operation. Any value above zero, e.g. 15, means update; null, 0 and
    /// negatives mean insert. A negative id therefore reaches the insert branch here, but the first
    /// pipeline rule rejects it, and Executar writes nothing when a rule fails.
    /// </summary>
    private Func<int?, Operacao> _ObterTipoOpercao = idProdutoECommerce =>
    {
        return (idProdutoECommerce.GetValueOrDefault() > 0 ? Operacao.ATUALIZACAO : Operacao.INCLUSAO);
    };

    /// <summary>
    /// Finds the platform by Oid, or null. The lambda is handed to MemoizeOneArgument, and the
    /// field keeps what Memoize returns. The key tuple includes the dbContext, so any reuse by that
    /// wrapper is tied to the context as well as to the Oid. Because this is an instance field, the
    /// wrapper lives as long as this object.
    /// </summary>
    private Func<(int oidPlataforma, EnterpriseDBContext dbContext), PlataformaECommerce?> _ObterPlataformaECommerce =
        new MemoizeOneArgument<(int oidPlataforma, EnterpriseDBContext dbContext), PlataformaECommerce?>(input =>
        {
            return input.dbContext.PlataformasECommerce.SingleOrDefault(x => x.Oid == input.oidPlataforma);
        }).Memoize();

    /// <summary>
    /// Resolves the platform origin that the rules compare with the Oid.PlataformaECommerce values.
    /// An Oid above 100000 is looked up and replaced by that platform's CategoriaPaiOid. Smaller
    /// Oids, and a large Oid with no matching row, are returned unchanged. Example: 42 gives 42,
    /// and 100123 whose row has CategoriaPaiOid 42 also gives 42.
    /// </summary>
    private Func<(int oidPlataforma, EnterpriseDBContext dbContext), int> _ObterOrigemPlataforma =
        new MemoizeOneArgument<(int oidPlataforma, EnterpriseDBContext dbContext), int>(input =>
        {
            var _PlataformaCorporativa = (input.oidPlataforma > 100000 ? input.dbContext.PlataformasECommerce.SingleOrDefault(x => x.Oid == input.oidPlataforma) : null);
            
            return (_PlataformaCorporativa != null ? _PlataformaCorporativa.CategoriaPaiOid : input.oidPlataforma);
        }).Memoize();

    /// <summary>
    /// Loads the product by Id together with its category links and platform, or null. The update
    /// path depends on these includes: _AtualizarCategoriasProdutoECommerce diffs against
    /// CategoriasProdutoECommerce, and the platform-mismatch message reads
    /// PlataformaECommerce.Nome.
    /// </summary>
    private Func<(int idProdutoECommerce, EnterpriseDBContext dbContext), ProdutoECommerce?> _ObterProdutoECommercePorId =
        new MemoizeOneArgument<(int idProdutoECommerce, EnterpriseDBContext dbContext), ProdutoECommerce?>(input =>
        {
            return input.dbContext.ProdutosECommerce
                .Include(x => x.CategoriasProdutoECommerce)
                .Include(x => x.PlataformaECommerce)
                .SingleOrDefault(x => x.Id == input.idProdutoECommerce);
        }).Memoize();

    /// <summary>
    /// Finds the product's SKU flagged ProdutoSemVariacao, with its platform included so that
    /// _AtualizarSkuProdutoECommerce can read ChaveReferenciaProduto. SingleOrDefault throws if a
    /// product has more than one such SKU, and Executar turns that exception into a rollback and an
    /// error result.
    /// </summary>
    private Func<(int idProdutoECommerce, EnterpriseDBContext dbContext), SkuProdutoECommerce?> _ObterSkuProdutoECommercePorId =
        new MemoizeOneArgument<(int idProdutoECommerce, EnterpriseDBContext dbContext), SkuProdutoECommerce?>(input =>
        {
            return input.dbContext.SkusProdutosECommerce
                .Include(x => x.PlataformaECommerce)
                .SingleOrDefault(x => x.ProdutoECommerceId == input.idProdutoECommerce && x.ProdutoSemVariacao);
        }).Memoize();

    /// <summary>
    /// Looks up the base Produto by Referencia; SingleOrDefault throws when more than one row
    /// shares the value. The callers only test the result for null or read its Referencia and
    /// Codigo.
    /// </summary>
    private Func<(string referencia, EnterpriseDBContext dbContext), Produto?> _ObterProdutoPorReferencia =
        new MemoizeOneArgument<(string referencia, EnterpriseDBContext dbContext), Produto?>(input =>
        {
            var _Produto = input.dbContext.Produtos.SingleOrDefault(x => x.Referencia == input.referencia);
            // The found entity, which may be null, is passed to DisposeEntity before it is
            // returned.
            input.dbContext.DisposeEntity<Produto>(_Produto);
            return _Produto;
        }).Memoize();

    /// <summary>
    /// Same lookup as the one above, keyed by Codigo instead of Referencia.
    /// _IncluirProdutoECommerce prefers this one whenever CodigoProduto is filled.
    /// </summary>
    private Func<(string codigo, EnterpriseDBContext dbContext), Produto?> _ObterProdutoPorCodigo =
        new MemoizeOneArgument<(string codigo, EnterpriseDBContext dbContext), Produto?>(input =>
        {
            var _Produto = input.dbContext.Produtos.SingleOrDefault(x => x.Codigo == input.codigo);
            input.dbContext.DisposeEntity<Produto>(_Produto);
            return _Produto;
        }).Memoize();

    #endregion Atributos

    #region Métodos

    /// <summary>
    /// Executa a atividade de Cadastrar ou Atualizar o Produto e-Commerce
    /// </summary>
    /// <param name="idProdutoECommerce">0 quando for inclusão e maior que 0 quando for atualização</param>
    /// <param name="dados"></param>
    /// <param name="dbContext"></param>
    /// <param name="transactionContext"></param>
    /// <returns></returns>
    public ResultadoOperacao<CadastrarAtualizarProdutoECommerceOutput> Executar(int idProdutoECommerce,
        CadastrarAtualizarProdutoECommerceInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            // The transaction is opened before validation. As a result, the reads done by the
            // rules and every SaveChanges of the write path fall between BeginTransaction and the
            // Commit or Rollback below.
            transactionContext.BeginTransaction(dbContext);

            // A null input skips the rules and yields the invalid result from
            // DadosInvalidosValidacao. The null-forgiving dados! below is therefore reached only
            // with a non-null input whose rules all passed.
            ResultadoValidacao<CadastrarAtualizarProdutoECommerceInput> _Resultado = (dados is not null ?
                _ExecutarValidacoes(idProdutoECommerce, dados, dbContext) :
                (new DadosInvalidosValidacao<CadastrarAtualizarProdutoECommerceInput>()).ObterResutadoInvalidoInputDados()
            );

            ResultadoOperacao<CadastrarAtualizarProdutoECommerceOutput> _ResultadoOperacao;

            // A rule failure is not an exception. It becomes an ERRO result with code E000A, whose
            // text ObterMensagemErro builds by replacing %mensagem with the failing rule's
            // message.
            if (_Resultado.DadosValidos)
                _ResultadoOperacao = _ContinuarAposValidacoes(idProdutoECommerce, dados!, dbContext, transactionContext);
            else
                _ResultadoOperacao = new ResultadoOperacao<CadastrarAtualizarProdutoECommerceOutput>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem =
                        new ObterMensagemErro().Executar("E000A",
                            new Dictionary<string, string>() { { "%mensagem", _Resultado.Mensagem! } })
                    }
                };

            // Commit runs on both branches, so a validation failure also ends with a commit rather
            // than a rollback. On that branch none of this class's write steps has run.
            transactionContext.Commit();

            return _ResultadoOperacao;
        }
        catch (Exception excecao)
        {
            // Any exception lands here, whether it comes from the rules, the seed, SaveChanges or
            // the converter. The rollback discards every SaveChanges made since BeginTransaction,
            // and the exception is turned into a ResultadoOperacao instead of propagating to the
            // caller.
            transactionContext.Rollback();

            return Utils.ObterResultadoOperacaoParaExcecao<CadastrarAtualizarProdutoECommerceOutput>.Obter(excecao);
        }
    }

    /// <summary>
    /// Executa as validações que validaram a entrada para o fluxo do Cadastrar Produto
    /// </summary>
    /// <param name="idProdutoECommerce"></param>
    /// <param name="dados"></param>
    /// <param name="dbContext"></param>
    /// <returns></returns>
    public ResultadoValidacao<CadastrarAtualizarProdutoECommerceInput> _ExecutarValidacoes(int idProdutoECommerce,
        CadastrarAtualizarProdutoECommerceInput dados, EnterpriseDBContext dbContext)
    {
        #region Declaração de variáveis locais

        // These local queries are all scoped to dados.OidPlataforma, so a code, reference, brand,
        // category or characteristic only counts if it belongs to the same platform. They are
        // plain closures, not memoized, so each rule that calls one queries again. They read dados
        // when they are invoked, which happens after the Oid default below has been applied.
        Func<ProdutoECommerce?> BuscarProdutoECommercePorCodigoEIntegrador = () =>
        {
            var _ProdutoECommerce =
                dbContext.ProdutosECommerce.SingleOrDefault(x => (x.Codigo == dados.Codigo && x.PlataformaECommerceOid == dados.OidPlataforma));

            return _ProdutoECommerce;
        };

        Func<ProdutoECommerce?> BuscarProdutoECommercePorReferenciaEIntegrador = () =>
        {
            var _ProdutoECommerce =
                dbContext.ProdutosECommerce.SingleOrDefault(x => (x.Referencia == dados.Referencia && x.PlataformaECommerceOid == dados.OidPlataforma));

            return _ProdutoECommerce;
        };

        Func<MarcaECommerce?> BuscarMarcaECommercePorIdEIntegrador = () =>
        {
            var _MarcaECommerce =
                dbContext.MarcasECommerce.SingleOrDefault(x => (x.Id == dados.IdMarcaECommerce && x.PlataformaECommerceOid == dados.OidPlataforma));

            return _MarcaECommerce;
        };

        // Takes the category id as an argument so that the per-category rules appended after the
        // main pipeline can share one closure. The characteristic lookup below follows the same
        // pattern.
        Func<int, CategoriaECommerce?> BuscarCategoriaECommercePorIdEIntegrador = idCategoria =>
        {
            var _CategoriaECommerce =
                dbContext.CategoriasECommerce.SingleOrDefault(x => (x.Id == idCategoria && x.PlataformaECommerceOid == dados.OidPlataforma));

            return _CategoriaECommerce;
        };

        Func<int, CaracteristicaECommerce?> BuscarCaracteristicaECommercePorIdEIntegrador = idCaracteristica =>
        {
            var _CaracteristicaECommerce =
                dbContext.CaracteristicasECommerce.SingleOrDefault(x => (x.Id == idCaracteristica && x.PlataformaECommerceOid == dados.OidPlataforma));

            return _CaracteristicaECommerce;
        };

        #endregion Declaração de variáveis locais

        // Only the update path fills in a missing Oid; on insert a null Oid is left for the rules
        // to reject.
        if (_ObterTipoOpercao(idProdutoECommerce) == Operacao.ATUALIZACAO)
        {
            // On update the platform may be omitted. It is then taken from the stored product, so
            // the later rules that use dados.OidPlataforma!.Value have a value and the
            // platform-match rule passes. This writes into the caller's input object. If the
            // product does not exist, the Oid stays null.
            if (dados.OidPlataforma == null)
                dados.OidPlataforma = _ObterProdutoECommercePorId((idProdutoECommerce, dbContext))?.PlataformaECommerceOid;
        }

        // Each Adicionar pairs a predicate that must hold with its failure message. Most
        // predicates are written as "not this operation || condition", so a rule applies only on
        // insert or only on update. The first rules check that the id is not negative. On insert,
        // the Oid must exceed 7 (null fails) and the platform must exist. On update, the product
        // must exist and keep its platform. The third rule passes a ready string, so its message
        // is interpolated when the pipeline is assembled.
        var pipeLine = new PipelineValidacoes<CadastrarAtualizarProdutoECommerceInput>(dados)

        .Adicionar((_) => idProdutoECommerce >= 0 ,
            (_) => $"O 'idProdutoECommerce' informado dever ser maior ou igual a zero (>= 0).")

        .Adicionar((_) => _ObterTipoOpercao(idProdutoECommerce) != Operacao.INCLUSAO || dados.OidPlataforma > 7,
            (_) => $"É obrigatório informar o OidPlataforma na inclusão do produto.")

        .Adicionar((_) => _ObterTipoOpercao(idProdutoECommerce) != Operacao.INCLUSAO || _ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)) is not null,
            $"Plataforma ECommerce não encontrada para o OidPlataforma ({dados.OidPlataforma}) informado.")

        .Adicionar((_) => _ObterTipoOpercao(idProdutoECommerce) == Operacao.INCLUSAO || _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)) is not null,
            (_) => $"ProdutoECommerce de ID ({idProdutoECommerce}) não encontrado.")

        .Adicionar((_) => _ObterTipoOpercao(idProdutoECommerce) != Operacao.ATUALIZACAO || _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).PlataformaECommerceOid == dados.OidPlataforma,
            (_) => $"A PlataformaECommerce ({_ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).PlataformaECommerce.Oid} - {_ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).PlataformaECommerce.Nome}) do ProdutoECommerce de Id {idProdutoECommerce} a ser atualizado " +
            $"difere da PlataformaECommerce informada ({_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Oid} - {_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Nome}).")

        .Adicionar((_) => (_ObterTipoOpercao(idProdutoECommerce) != Operacao.INCLUSAO || dados.PossuiVariacao == true) || (!string.IsNullOrWhiteSpace(dados.DadosProduto?.CodigoProduto) || !string.IsNullOrWhiteSpace(dados.Referencia)),
            (_) => $"É obrigatório informar o CodigoProduto OU a Referencia na inclusão de produto sem variação.")

        .Adicionar((_) => (_ObterTipoOpercao(idProdutoECommerce) != Operacao.INCLUSAO || dados.PossuiVariacao == true) || (string.IsNullOrWhiteSpace(dados.DadosProduto?.CodigoProduto) || string.IsNullOrWhiteSpace(dados.Referencia)),
            (_) => $"Não é permitido informar o CodigoProduto E a Referencia simultâneamente na inclusão de produto sem variação.")

        .Adicionar((_) => _ObterTipoOpercao(idProdutoECommerce) == Operacao.INCLUSAO || (string.IsNullOrEmpty(dados.Referencia) || _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).Referencia == dados.Referencia),
            (_) => $"Não é permitido modificar a Referencia na alteração de um ProdutoECommerce.")

        .Adicionar((_) => (_ObterTipoOpercao(idProdutoECommerce) != Operacao.INCLUSAO || dados.PossuiVariacao == true) || (string.IsNullOrWhiteSpace(dados.DadosProduto?.CodigoProduto) || _ObterProdutoPorCodigo((dados.DadosProduto.CodigoProduto, dbContext)) is not null),
            (_) => $"Não foi encontrado produto para o CodigoProduto ({dados.DadosProduto?.CodigoProduto}) informado.")

        .Adicionar((_) => (_ObterTipoOpercao(idProdutoECommerce) != Operacao.INCLUSAO || dados.PossuiVariacao != true) || (_ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) == Oid.PlataformaECommerce.TRAY_CORP) || (!string.IsNullOrWhiteSpace(dados.Referencia)),
            (_) => $"Campo 'Referencia' é obrigatório para a inclusão de ProdutoECommerce.")

        .Adicionar((_) => _ObterTipoOpercao(idProdutoECommerce) != Operacao.INCLUSAO || (!string.IsNullOrWhiteSpace(dados.Referencia) ? _ObterProdutoPorReferencia((dados.Referencia, dbContext)) is not null : true),
            (_) => $"Não foi encontrado produto para a Referencia ({dados.Referencia}) informada.")

        .Adicionar((_) => (_ObterTipoOpercao(idProdutoECommerce) != Operacao.ATUALIZACAO || string.IsNullOrEmpty(dados.DadosProduto?.CodigoProduto) || _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).PossuiVariacao || _ObterSkuProdutoECommercePorId((idProdutoECommerce, dbContext)).CodigoProduto == dados.DadosProduto.CodigoProduto),
            (_) => $"Não é permitido modificar o CodigoProduto na alteração de um produto e-commerce.")

        .Adicionar((_) => _ObterTipoOpercao(idProdutoECommerce) != Operacao.INCLUSAO || BuscarProdutoECommercePorReferenciaEIntegrador() == null,
            (_) => $"A Referencia informada ({dados.Referencia}) já está cadastrado para um ProdutoECommerce da plataforma " +
                    $"({_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Oid} - {_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Nome}).")

        .Adicionar((_) => (dados.Codigo.GetValueOrDefault() <= 0 || _ObterTipoOpercao(idProdutoECommerce) != Operacao.INCLUSAO) || BuscarProdutoECommercePorCodigoEIntegrador() == null,
            (_) => $"O Codigo informado ({dados.Codigo}) já está cadastrado para um ProdutoECommerce da plataforma " +
                    $"({_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Oid} - {_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Nome}).")

        .Adicionar((_) => (dados.Codigo.GetValueOrDefault() <= 0 || _ObterTipoOpercao(idProdutoECommerce) != Operacao.ATUALIZACAO) || BuscarProdutoECommercePorCodigoEIntegrador() == null || BuscarProdutoECommercePorCodigoEIntegrador().Id == idProdutoECommerce,
            (_) => $"O Codigo informado ({dados.Codigo}) já está cadastrado para um ProdutoECommerce da plataforma " +
                    $"({_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Oid} - {_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Nome}).")

        .Adicionar((_) => (dados.BuscarAtualizacaoIntegrador != true) || (_ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) == Oid.PlataformaECommerce.IDERIS),
            (_) => $"O campo 'BuscarAtualizacaoIntegrador' só pode ser TRUE para a plataforma IDERIS.")

        .Adicionar((_) => _ObterTipoOpercao(idProdutoECommerce) != Operacao.INCLUSAO || (!string.IsNullOrWhiteSpace(dados.Nome)),
            (_) => $"O campo 'Nome' é obrigatório.")

        .Adicionar((_) => (_ObterTipoOpercao(idProdutoECommerce) != Operacao.ATUALIZACAO || dados.Nome == null) || (dados.Nome.Trim() != string.Empty),
            (_) => $"O campo 'Nome' se informado na atualização, não pode ser vazio.")

        .Adicionar((_) => (string.IsNullOrWhiteSpace(dados.Nome) ? true : dados.Nome.Length <= 150),
            (_) => $"O campo 'Nome' deve ter no máximo 150 caracteres.")

        .Adicionar((_) => (_ObterTipoOpercao(idProdutoECommerce) != Operacao.INCLUSAO || !string.IsNullOrWhiteSpace(dados.Descricao)),
            (_) => $"O campo 'Descricao' é obrigatório.")

        .Adicionar((_) => (_ObterTipoOpercao(idProdutoECommerce) != Operacao.ATUALIZACAO || dados.Descricao == null) || (dados.Descricao.Trim() != string.Empty),
            (_) => $"O campo 'Descricao' se informado na atualização, não pode ser vazio.")
        
        .Adicionar((_) => (string.IsNullOrWhiteSpace(dados.DescricaoCurta) ? true : dados.DescricaoCurta.Length <= 1000),
            (_) => $"O campo 'DescricaoCurta' deve ter no máximo 1000 caracteres.")

        .Adicionar((_) => (string.IsNullOrWhiteSpace(dados.Titulo) ? true : dados.Titulo.Length <= 150),
            (_) => $"O campo 'Titulo' deve ter no máximo 150 caracteres.")

        .Adicionar((_) => (string.IsNullOrWhiteSpace(dados.PalavrasChave) ? true : dados.PalavrasChave.Length <= 8000),
            (_) => $"O campo 'PalavrasChave' deve ter no máximo 8000 caracteres.")

        .Adicionar((_) => (string.IsNullOrWhiteSpace(dados.Link) ? true : dados.Link.Length <= 254),
            (_) => $"O campo 'Link' deve ter no máximo 254 caracteres.")

        .Adicionar((_) => (string.IsNullOrWhiteSpace(dados.Modelo) ? true : dados.Modelo.Length <= 150),
            (_) => $"O campo 'Modelo' deve ter no máximo 150 caracteres.")

        .Adicionar((_) => (_ObterTipoOpercao(idProdutoECommerce) != Operacao.INCLUSAO || dados.IdMarcaECommerce.GetValueOrDefault() > 0),
            (_) => $"O campo 'IdMarcaECommerce' é obrigatório para inclusão de ProdutoECommerce.")

        .Adicionar((_) => (_ObterTipoOpercao(idProdutoECommerce) != Operacao.ATUALIZACAO || dados.IdMarcaECommerce == null) || (dados.IdMarcaECommerce.Value > 0),
            (_) => $"O campo 'IdMarcaECommerce' se informado na atualização, deve ser maior que 0.")

        .Adicionar((_) => (dados.IdMarcaECommerce.GetValueOrDefault() <= 0) || BuscarMarcaECommercePorIdEIntegrador() != null,
            (_) => $"Não foi encontrada a Marca de ID ({dados.IdMarcaECommerce}) para o Integrador " +
                $"({_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Oid} - {_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Nome}).")

        .Adicionar((_) => _ObterTipoOpercao(idProdutoECommerce) != Operacao.INCLUSAO || (dados.IdsCategoriasECommerce != null && dados.IdsCategoriasECommerce.Count > 0),
            (_) => $"É obrigatório para inclusão de ProdutoECommerce informar pelo menos uma CategoriaECommerce (Id).")

        .Adicionar((_) => (_ObterTipoOpercao(idProdutoECommerce) != Operacao.ATUALIZACAO || dados.IdsCategoriasECommerce == null) || dados.IdsCategoriasECommerce.Count > 0,
            (_) => $"O campo 'CategoriaECommerce' se informado na atualização, não deve ser vazio.")

        .Adicionar((_) => (_ObterTipoOpercao(idProdutoECommerce) != Operacao.ATUALIZACAO || dados.PossuiVariacao == null) || dados.PossuiVariacao == _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)).PossuiVariacao,
            (_) => $"O campo 'PossuiVariacao' não pode ser alterado.")

        .Adicionar((_) => (_ObterTipoOpercao(idProdutoECommerce) != Operacao.INCLUSAO || dados.PossuiVariacao == true) || (_ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) != Oid.PlataformaECommerce.VTEX) && (_ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) != Oid.PlataformaECommerce.IDERIS),
            (_) => $"Esta plataforma não aceita produto sem variação.")

        .Adicionar((_) => (string.IsNullOrWhiteSpace(dados.MensagemAdicional) ? true : dados.MensagemAdicional.Length <= 1000),
            (_) => $"O campo 'MensagemAdicional' deve ter no máximo 1000 caracteres.")

        .Adicionar((_) => (string.IsNullOrWhiteSpace(dados.MensagemAdicional) || _ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) == Oid.PlataformaECommerce.TRAY_VAREJO),
            (_) => $"O campo 'MensagemAdicional' não está disponível para esta plataforma e-commerce.");

        // The fixed rules above cover the reference and product code, uniqueness of Referencia and
        // Codigo within the platform (on update the code may belong to this same product), field
        // lengths, the brand, PossuiVariacao and MensagemAdicional. After them, one existence rule
        // is appended per requested category id, in list order. A null list adds no rules; on
        // insert that case is already rejected by the at-least-one-category rule. Duplicate ids
        // add duplicate rules.
        dados.IdsCategoriasECommerce?.ForEach(idCategoria =>
        {
            // The message reads the platform again through the memoized lookup. It relies on the
            // Oid having passed the platform rules above.
            pipeLine.Adicionar((_) => BuscarCategoriaECommercePorIdEIntegrador(idCategoria) != null,
                (_) => $"Não foi encontrada a Categoria de ID ({idCategoria}) para o Integrador " +
                    $"({_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Oid} - {_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Nome}).");
        });

        // These are the characteristic rules. For VTEX and IDERIS origins both ids must be absent
        // or 0. For other origins neither may be negative, and an insert with variation needs at
        // least one of them. Dois above 0 requires Um, and each id above 0 must exist on the
        // platform. Example: Um null with Dois 5 fails with "não foi informado", while Um 3 with
        // Dois 0 only checks that 3 exists.
        pipeLine

        .Adicionar((_) => _ObterTipoOpercao(idProdutoECommerce) != Operacao.INCLUSAO || (dados.PossuiVariacao != true || (_ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) == Oid.PlataformaECommerce.VTEX || _ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) == Oid.PlataformaECommerce.IDERIS || (dados.IdCaracteristicaVariacaoUm.GetValueOrDefault() != 0 || dados.IdCaracteristicaVariacaoDois.GetValueOrDefault() != 0))),
            (_) => $"É obrigatório para inclusão de ProdutoECommerce com variação informar a(s) característica(s) para variação.")

        .Adicionar((_) => (_ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) == Oid.PlataformaECommerce.VTEX || _ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) == Oid.PlataformaECommerce.IDERIS || dados.IdCaracteristicaVariacaoUm.GetValueOrDefault() >= 0 ),
            (_) => $"O campo 'IdCaracteristicaVariacaoUm' possui um valor inválido.")

        .Adicionar((_) => (_ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) == Oid.PlataformaECommerce.VTEX || _ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) == Oid.PlataformaECommerce.IDERIS || dados.IdCaracteristicaVariacaoDois.GetValueOrDefault() >= 0 ),
            (_) => $"O campo 'IdCaracteristicaVariacaoDois' possui um valor inválido.")

        .Adicionar((_) => ((_ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) != Oid.PlataformaECommerce.VTEX) && (_ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) != Oid.PlataformaECommerce.IDERIS)) || (dados.IdCaracteristicaVariacaoUm.GetValueOrDefault() == 0 && dados.IdCaracteristicaVariacaoDois.GetValueOrDefault() == 0),
            (_) => $"Não é permitido informar características para esta plataforma.")

        .Adicionar((_) => dados.IdCaracteristicaVariacaoUm.GetValueOrDefault() != 0 || dados.IdCaracteristicaVariacaoDois.GetValueOrDefault() <= 0,
            (_) => $"O campo 'IdCaracteristicaVariacaoUm' não foi informado.")

        .Adicionar((_) => dados.IdCaracteristicaVariacaoUm.GetValueOrDefault() <= 0 || BuscarCaracteristicaECommercePorIdEIntegrador((dados.IdCaracteristicaVariacaoUm!.GetValueOrDefault())) != null,
            (_) => $"Não foi encontrada a Característica de ID ({dados.IdCaracteristicaVariacaoUm}) para o Integrador " +
                $"({_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Oid} - {_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Nome}).")

        .Adicionar((_) => dados.IdCaracteristicaVariacaoDois.GetValueOrDefault() <= 0|| BuscarCaracteristicaECommercePorIdEIntegrador((dados.IdCaracteristicaVariacaoDois!.GetValueOrDefault())) != null,
            (_) => $"Não foi encontrada a Característica de ID ({dados.IdCaracteristicaVariacaoDois}) para o Integrador " +
                $"({_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Oid} - {_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).Nome}).");

        // On insert, a null PossuiVariacao counts as without variation. In that case exactly one
        // of CodigoProduto and Referencia must be sent, and VTEX or IDERIS origins reject the
        // product. Length limits are measured on the untrimmed text, while the stored values are
        // trimmed. For example, a 150-character Nome followed by a space fails the 150 limit.
        // Executar reads DadosValidos and Mensagem from the returned result.
        return pipeLine.Executar();
    }

    /// <summary>
    /// Executa a continuação do fluxo do Cadastrar Produto após ele ser validado
    /// </summary>
    /// <param name="idProdutoECommerce"></param>
    /// <param name="dados"></param>
    /// <param name="dbContext"></param>
    /// <param name="transactionContext"></param>
    public ResultadoOperacao<CadastrarAtualizarProdutoECommerceOutput> _ContinuarAposValidacoes(int idProdutoECommerce,
        CadastrarAtualizarProdutoECommerceInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        // Picks the write path with the same id test the rules used. Both paths return the tracked
        // product with its categories and brand filled in, which the converter reads.
        ProdutoECommerce _ProdutoECommerce = (_ObterTipoOpercao(idProdutoECommerce) == Operacao.INCLUSAO ? _IncluirProdutoECommerce(dados, dbContext, transactionContext)
                                            : _AtualizarProdutoECommerce(idProdutoECommerce, dados, dbContext));

        // SKUs are read back after the writes, so on insert the output includes the SKU just
        // created; the list may be empty.
        var skusProdutoECommerce = dbContext.SkusProdutosECommerce.Where(x => (x.ProdutoECommerceId != null && x.ProdutoECommerceId == _ProdutoECommerce!.Id)).ToList();

        return new ResultadoOperacao<CadastrarAtualizarProdutoECommerceOutput>()
        {
            Resultado = new CadastrarAtualizarProdutoECommerceOutput()
            {
                ProdutoECommerce = new ConversorProdutoECommerceOutput().Converter(_ProdutoECommerce!, skusProdutoECommerce!)
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }

    /// <summary>
    /// Monta a entidade e persiste o Produto e-Commerce
    /// </summary>
    /// <param name="dados"></param>
    /// <param name="dbContext"></param>
    /// <returns></returns>
    private ProdutoECommerce _IncluirProdutoECommerce(CadastrarAtualizarProdutoECommerceInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        // _CodigoProduto is set only for products without variation, where it feeds the SKU. With
        // variation it stays empty and no SKU is created.
        var _Referencia = "";
        var _CodigoProduto = "";

        if (dados.PossuiVariacao == true)
        {
            // With variation, the reference comes from the input, trimmed. The exception is a
            // TRAY_CORP origin, where the rules let the reference be omitted and it is stored
            // empty.
            _Referencia = (_ObterOrigemPlataforma((dados.OidPlataforma!.Value, dbContext)) == Oid.PlataformaECommerce.TRAY_CORP ? string.Empty : dados.Referencia!.Trim());
        }
        else 
        {
            // Without variation, the base Produto is found by CodigoProduto when one is given,
            // otherwise by Referencia. The rules ensure that exactly one of them was sent and that
            // the matching product exists.
            var _Produto = (!string.IsNullOrWhiteSpace(dados.DadosProduto?.CodigoProduto) ?
                        _ObterProdutoPorCodigo((dados.DadosProduto!.CodigoProduto!, dbContext)) :
                        _ObterProdutoPorReferencia((dados.Referencia!, dbContext)));

            // The stored reference depends on the platform's ChaveReferenciaProduto: "R" keeps the
            // Produto's Referencia, and any other value uses its Codigo. Example: a Produto with
            // Referencia " AB1 " and Codigo "900" gives "AB1" on an "R" platform and "900"
            // elsewhere. The SKU code is always the trimmed Codigo.
            _Referencia = (_ObterPlataformaECommerce((dados.OidPlataforma!.Value, dbContext)).ChaveReferenciaProduto == "R" ? _Produto!.Referencia.Trim() : _Produto!.Codigo.Trim());
            _CodigoProduto = _Produto!.Codigo.Trim();
        }

        // The id comes from the PRODUTO_ECOMMERCE seed. Optional texts default to empty strings,
        // and a missing Codigo or one at or below 0 becomes 0. A null IntegraComECommerce yields
        // Desativado true. OidStatusCatalogo keeps null or values above 7 and replaces anything
        // else by 7, so 3 becomes 7 and 9 stays 9. SkuProdutoECommerceId starts at 0.
        ProdutoECommerce _ProdutoECommerce = new()
        {
            Id = _ObterNovoId(dbContext, transactionContext, Constantes.Semente.PRODUTO_ECOMMERCE),
            PlataformaECommerceOid = dados.OidPlataforma!.Value,
            Codigo = (dados.Codigo.GetValueOrDefault() <= 0 ? 0 : dados.Codigo!.Value),
            Nome = dados.Nome!.Trim(),
            Descricao = dados.Descricao!.Trim(),
            DescricaoCurta = (!string.IsNullOrWhiteSpace(dados.DescricaoCurta) ? dados.DescricaoCurta!.Trim() : string.Empty),
            MarcaECommerceId = dados.IdMarcaECommerce,
            Referencia = _Referencia,
            DescricaoMetaTag = (!string.IsNullOrWhiteSpace(dados.DescricaoMetaTag) ? dados.DescricaoMetaTag!.Trim() :  string.Empty),
            Titulo = (!string.IsNullOrWhiteSpace(dados.Titulo) ? dados.Titulo!.Trim() : string.Empty),
            PalavrasChave = (!string.IsNullOrWhiteSpace(dados.PalavrasChave) ? dados.PalavrasChave!.Trim() : string.Empty),
            Link = (!string.IsNullOrWhiteSpace(dados.Link) ? dados.Link!.Trim() : string.Empty),
            LinkVideo = (!string.IsNullOrWhiteSpace(dados.LinkVideo) ? dados.LinkVideo!.Trim() : string.Empty),
            Desativado = !dados.IntegraComECommerce.GetValueOrDefault(),
            IntegradoSite = false,
            BuscarAtualizacaoIntegrador = dados.BuscarAtualizacaoIntegrador.GetValueOrDefault(),
            SkuProdutoECommerceId = 0,
            PossuiVariacao = dados.PossuiVariacao!.GetValueOrDefault(),
            Modelo = (!string.IsNullOrWhiteSpace(dados.Modelo) ? dados.Modelo!.Trim() : string.Empty),
            Informacoes = (!string.IsNullOrWhiteSpace(dados.Informacoes) ? dados.Informacoes!.Trim() : string.Empty),
            Especificacoes = (!string.IsNullOrWhiteSpace(dados.Especificacoes) ? dados.Especificacoes!.Trim() : string.Empty),
            CodigoCatalogo = dados.CodigoCatalogo,
            OidStatusCatalogo = (dados.OidStatusCatalogo > 7 || dados.OidStatusCatalogo == null ? dados.OidStatusCatalogo : 7),
            MensagemAdicional = (!string.IsNullOrWhiteSpace(dados.MensagemAdicional) ? dados.MensagemAdicional!.Trim() : string.Empty),
            DataAtualizacaoCadastro = new ObterDataHoraBD().Executar(dbContext)
        };

        dbContext.Add(_ProdutoECommerce);

        // Each category id becomes a link marked Principal, so every linked category is principal.
        // The list is non-null here because the insert rules require at least one id.
        dados.IdsCategoriasECommerce!.ForEach(idCategoria =>
        {
            dbContext.Add(new ProdutoCategoriaECommerce()
            {
                ProdutoECommerceId = _ProdutoECommerce.Id,
                CategoriaECommerceId = idCategoria,
                Principal = true
            });
        });

        // This first save writes the product and its links, so the product row exists before the
        // SKU row that points at its Id is inserted.
        dbContext.SaveChanges();

        // Without variation, a SKU is inserted and its id is stored on the product. With
        // variation, the SKU id stays 0 and Referencia is cleared, so a reference written by the
        // first save for a variation product becomes an empty string in the second.
        _ProdutoECommerce.SkuProdutoECommerceId = (!_ProdutoECommerce.PossuiVariacao ? CadastrarSkuProdutoECommerce(dados, dbContext, _ProdutoECommerce, _CodigoProduto, _Referencia, transactionContext) : 0);
        _ProdutoECommerce.Referencia = (_ProdutoECommerce.PossuiVariacao) ? string.Empty : _ProdutoECommerce.Referencia;

        dbContext.Update(_ProdutoECommerce);

        // The second save stores the SKU id and the reference change inside the same transaction.
        dbContext.SaveChanges();

        // Loads the category links and the brand onto the tracked entity for the output converter.
        return CompletarInformacoesProdutoECommerce(dbContext, _ProdutoECommerce);
    }

    /// <summary>
    /// Monta a entidade e persiste o Sku Produto do Produto e-Commerce
    /// </summary>
    /// <param name="dados"></param>
    /// <param name="dbContext"></param>
    /// <param name="produtoECommerce"></param>
    /// <param name="codigoProduto"></param>
    /// <param name="referencia"></param>
    /// <returns></returns>
    private int CadastrarSkuProdutoECommerce(CadastrarAtualizarProdutoECommerceInput dados, EnterpriseDBContext dbContext,
        ProdutoECommerce produtoECommerce, string codigoProduto, string referencia, ITransactionContext transactionContext)
    {
        // Expects DadosProduto to be present. Prices, sizes, weights, unit and offer dates are
        // copied as given, while ModalidadeFrete, Kit and EstoqueInfinito get fixed values. The
        // ProdutoSemVariacao flag set to true is what _ObterSkuProdutoECommercePorId filters on to
        // find this SKU during an update.
        SkuProdutoECommerce _SkuProdutoECommerce = new SkuProdutoECommerce()
        {
            Id = _ObterNovoId(dbContext, transactionContext, Constantes.Semente.SKU_PRODUTO_ECOMMERCE),
            PlataformaECommerceOid = produtoECommerce.PlataformaECommerceOid,
            CodigoProduto = codigoProduto,
            Referencia = referencia,
            ModalidadeFrete = "",
            ProdutoSemVariacao = true,
            ProdutoECommerceId = produtoECommerce.Id,
            Preco = dados.DadosProduto!.Preco,
            PrecoDeLista = dados.DadosProduto!.PrecoLista,
            PercentualAcrescimoPrecoLista = dados.DadosProduto!.PercentualAcrescimoPrecoLista,
            Altura = dados.DadosProduto!.Altura,
            Comprimento = dados.DadosProduto!.Comprimento,
            Largura = dados.DadosProduto!.Largura,
            PesoKilos = dados.DadosProduto!.PesoKg,
            PesoCubico = dados.DadosProduto!.PesoCubico,
            Unidade = dados.DadosProduto!.Unidade,
            Kit = false,
            EstoqueInfinito = false,
            AlturaReal = dados.DadosProduto!.AlturaReal,
            ComprimentoReal = dados.DadosProduto!.ComprimentoReal,
            LarguraReal = dados.DadosProduto!.LarguraReal,
            PesoRealKilos = dados.DadosProduto!.PesoRealKg,
            InicioOferta = dados.DadosProduto!.OfertaInicio,
            FimOferta = dados.DadosProduto!.OfertaFim,
        };

        dbContext.Add(_SkuProdutoECommerce);
        // Saved before returning, so the SKU row exists when the caller stores its id on the
        // product.
        dbContext.SaveChanges();

        return _SkuProdutoECommerce.Id;
    }

    /// <summary>
    /// Completa modelo (model) com informações que a operação como um todo necessita
    /// </summary>
    /// <param name="dbContext"></param>
    /// <param name="produtoECommerce"></param>
    /// <returns></returns>
    private ProdutoECommerce CompletarInformacoesProdutoECommerce(
        EnterpriseDBContext dbContext, ProdutoECommerce produtoECommerce)
    {
        // Queries the links and the brand directly instead of relying on navigation properties. A
        // brand id with no row leaves MarcaECommerce null.
        produtoECommerce.CategoriasProdutoECommerce = dbContext.ProdutosCategoriasECommerce.Where(x => (x.ProdutoECommerceId == produtoECommerce.Id)).ToList();
        produtoECommerce.MarcaECommerce = dbContext.MarcasECommerce.SingleOrDefault(x => x.Id == produtoECommerce.MarcaECommerceId);

        return produtoECommerce;
    }

    private int _ObterNovoId(EnterpriseDBContext dbContext, ITransactionContext transactionContext, string tipoSemente)
    {
        // Asks the numbering seed of the given type, always in group 7, for the next number,
        // passing only the dbContext.
        ResultadoOperacao<int> _Resultado = (new ObterSementeNumeracao()).Executar(new SementeInput()
        {
            Tipo = tipoSemente,
            OidGrupo = 7
        }, dbContext);

        // A failed seed becomes an exception that aborts the whole operation. Executar then rolls
        // back, including any product already saved in this call.
        if (_Resultado.Status == StatusOperacao.SUCESSO)
            return _Resultado.Resultado;
        else
            throw new Exception($"Erro ao obter ID a partir da SEMENTE: " + _Resultado.Erro!.Mensagem);
    }

    /// <summary>
    /// Monta a entidade e atualiza o Produto e-Commerce
    /// </summary>
    /// <param name="idProdutoECommerce"></param>
    /// <param name="dados"></param>
    /// <param name="dbContext"></param>
    /// <returns></returns>
    private ProdutoECommerce _AtualizarProdutoECommerce(int idProdutoECommerce, CadastrarAtualizarProdutoECommerceInput dados, EnterpriseDBContext dbContext)
    {
        // Uses the memoized lookup, which includes the categories and platform. The rules have
        // already shown that this product exists.
        ProdutoECommerce _ProdutoECommerce = _ObterProdutoECommercePorId((idProdutoECommerce, dbContext))!;

        // The SKU is updated first, and only for products without variation when DadosProduto is
        // sent. Otherwise a new, unsaved SkuProdutoECommerce is assigned and nothing is written
        // for SKUs.
        SkuProdutoECommerce _SkuProdutoECommerce = (!_ProdutoECommerce.PossuiVariacao && dados.DadosProduto is not null ? _AtualizarSkuProdutoECommerce(idProdutoECommerce, dados, dbContext) : new SkuProdutoECommerce());

        // Null keeps the stored value for numbers and flags. Nome, Descricao, DescricaoMetaTag and
        // MensagemAdicional also keep it when blank. The other text fields replace the stored
        // value whenever they are non-null. Example: DescricaoMetaTag "  " keeps the old text,
        // while Titulo "  " stores "".
        _ProdutoECommerce.Codigo = (dados.Codigo == null ? _ProdutoECommerce.Codigo : dados.Codigo.Value);
        _ProdutoECommerce.Nome = (!string.IsNullOrWhiteSpace(dados.Nome) ? dados.Nome!.Trim() : _ProdutoECommerce.Nome);
        _ProdutoECommerce.Descricao = (!string.IsNullOrWhiteSpace(dados.Descricao) ? dados.Descricao!.Trim() : _ProdutoECommerce.Descricao);
        _ProdutoECommerce.DescricaoCurta = (dados.DescricaoCurta != null ? dados.DescricaoCurta!.Trim() : _ProdutoECommerce.DescricaoCurta);
        // Only a brand id above 0 replaces the stored one; the rules already reject 0 or negatives
        // when sent on update.
        _ProdutoECommerce.MarcaECommerceId = (dados.IdMarcaECommerce > 0 ? dados.IdMarcaECommerce : _ProdutoECommerce.MarcaECommerceId);
        _ProdutoECommerce.DescricaoMetaTag = (!string.IsNullOrWhiteSpace(dados.DescricaoMetaTag) ? dados.DescricaoMetaTag!.Trim() : _ProdutoECommerce.DescricaoMetaTag);
        _ProdutoECommerce.Titulo = (dados.Titulo != null ? dados.Titulo!.Trim() : _ProdutoECommerce.Titulo);
        _ProdutoECommerce.PalavrasChave = (dados.PalavrasChave != null ? dados.PalavrasChave!.Trim() : _ProdutoECommerce.PalavrasChave);
        _ProdutoECommerce.Link = (dados.Link != null ? dados.Link!.Trim() : _ProdutoECommerce.Link);
        _ProdutoECommerce.LinkVideo = (dados.LinkVideo != null ? dados.LinkVideo!.Trim() : _ProdutoECommerce.LinkVideo);
        // IntegraComECommerce is inverted: true stores Desativado false, false stores true, and
        // null keeps the current value.
        _ProdutoECommerce.Desativado = (dados.IntegraComECommerce == null ? _ProdutoECommerce.Desativado : !dados.IntegraComECommerce.Value);
        // PossuiVariacao can only be null or equal to the stored value here, because the rules
        // forbid changing it.
        _ProdutoECommerce.PossuiVariacao = (dados.PossuiVariacao == null ? _ProdutoECommerce.PossuiVariacao : dados.PossuiVariacao.Value);
        _ProdutoECommerce.BuscarAtualizacaoIntegrador = (dados.BuscarAtualizacaoIntegrador == null ? _ProdutoECommerce.BuscarAtualizacaoIntegrador : dados.BuscarAtualizacaoIntegrador.Value);
        _ProdutoECommerce.Modelo = (dados.Modelo != null ? dados.Modelo!.Trim() : _ProdutoECommerce.Modelo);
        _ProdutoECommerce.Informacoes = (dados.Informacoes != null ? dados.Informacoes!.Trim() : _ProdutoECommerce.Informacoes);
        _ProdutoECommerce.Especificacoes = (dados.Especificacoes != null ? dados.Especificacoes!.Trim() : _ProdutoECommerce.Especificacoes);
        _ProdutoECommerce.CodigoCatalogo = (dados.CodigoCatalogo == null ? _ProdutoECommerce.CodigoCatalogo : dados.CodigoCatalogo);
        _ProdutoECommerce.OidStatusCatalogo = (dados.OidStatusCatalogo == null ? _ProdutoECommerce.OidStatusCatalogo : dados.OidStatusCatalogo);
        _ProdutoECommerce.MensagemAdicional = (!string.IsNullOrWhiteSpace(dados.MensagemAdicional) ? dados.MensagemAdicional!.Trim() : _ProdutoECommerce.MensagemAdicional);
        _ProdutoECommerce.IdCaracteristicaVariacaoUm = (dados.IdCaracteristicaVariacaoUm == null ? _ProdutoECommerce.IdCaracteristicaVariacaoUm : dados.IdCaracteristicaVariacaoUm);
        _ProdutoECommerce.IdCaracteristicaVariacaoDois = (dados.IdCaracteristicaVariacaoDois == null ? _ProdutoECommerce.IdCaracteristicaVariacaoDois : dados.IdCaracteristicaVariacaoDois);
        // The timestamp comes from the database clock through ObterDataHoraBD, not from the
        // application.
        _ProdutoECommerce.DataAtualizacaoCadastro = new ObterDataHoraBD().Executar(dbContext);

        dbContext.Update(_ProdutoECommerce);
        // Saved before the category reconciliation, which runs its own SaveChanges.
        dbContext.SaveChanges();
        
        // Categories are reconciled only when a list is sent. The rules make that list non-empty
        // and existing, so this path cannot leave a product without categories.
        _ProdutoECommerce.CategoriasProdutoECommerce = (dados.IdsCategoriasECommerce is not null ? _AtualizarCategoriasProdutoECommerce(dados, _ProdutoECommerce, dbContext) : _ProdutoECommerce.CategoriasProdutoECommerce);
        
        // Reloaded because MarcaECommerceId may have changed, and the lookup's includes do not
        // bring the brand.
        _ProdutoECommerce.MarcaECommerce = dbContext.MarcasECommerce.SingleOrDefault(x => x.Id == _ProdutoECommerce.MarcaECommerceId);

        return _ProdutoECommerce;
    }

    /// <summary>
    /// Atualiza as categorias do Produto E-commerce
    /// </summary>
    /// <param name="dados"></param>
    /// <param name="produtoECommerce"></param>
    /// <param name="dbContext"></param>
    /// <returns></returns>
    private List<ProdutoCategoriaECommerce> _AtualizarCategoriasProdutoECommerce(CadastrarAtualizarProdutoECommerceInput dados, ProdutoECommerce produtoECommerce, EnterpriseDBContext dbContext)
    {
        // Diffs the stored category ids against the requested ones. Except yields distinct values,
        // so a repeated input id adds only one link. Example: stored {1, 2, 3} and requested {2,
        // 4, 4} add 4 and remove 1 and 3, leaving 2 and 4.
        var _IdsCategoriasECommerceRegistradas = produtoECommerce.CategoriasProdutoECommerce.Select(x => x.CategoriaECommerceId).ToList();

        var _IdsCategoriasECommerceInclusao = dados.IdsCategoriasECommerce!.Except(_IdsCategoriasECommerceRegistradas).ToList();

        var _IdsCategoriasECommerceExclusao = _IdsCategoriasECommerceRegistradas.Except(dados.IdsCategoriasECommerce!).ToList();

        _IdsCategoriasECommerceInclusao?.ForEach(idCategoria =>
        {
            // New links are marked Principal, the same as on insert.
            dbContext.Add(new ProdutoCategoriaECommerce()
            {
                ProdutoECommerceId = produtoECommerce.Id,
                CategoriaECommerceId = idCategoria,
                Principal = true
            });
        });

        _IdsCategoriasECommerceExclusao?.ForEach(idCategoria =>
        {
            // Each removal looks the link up again by product and category id before removing it.
            dbContext.Remove(dbContext.ProdutosCategoriasECommerce
                .SingleOrDefault(x => x.ProdutoECommerceId == produtoECommerce.Id && x.CategoriaECommerceId == idCategoria));
        });

        dbContext.SaveChanges();

        // Returns the links read back after the save; the caller assigns them to the product's
        // collection.
        return dbContext.ProdutosCategoriasECommerce.Where(x => (x.ProdutoECommerceId == produtoECommerce.Id)).ToList();
    }

    /// <summary>
    /// Atualiza os campos do sku do produto ecommerce
    /// </summary>
    /// <param name="idProdutoECommerce"></param>
    /// <param name="dados"></param>
    /// <param name="dbContext"></param>
    private SkuProdutoECommerce _AtualizarSkuProdutoECommerce(int idProdutoECommerce, CadastrarAtualizarProdutoECommerceInput dados, EnterpriseDBContext dbContext)
    {
        // Loads the SKU flagged ProdutoSemVariacao. The caller reaches this method only for
        // products without variation.
        SkuProdutoECommerce _SkuProdutoECommerce = _ObterSkuProdutoECommercePorId((idProdutoECommerce, dbContext))!;
        
        // CodigoProduto changes only when it is non-empty, and the rules require it to match the
        // stored code, so this normally rewrites the same value.
        _SkuProdutoECommerce.CodigoProduto = (!string.IsNullOrEmpty(dados.DadosProduto!.CodigoProduto) ? dados.DadosProduto!.CodigoProduto : _SkuProdutoECommerce.CodigoProduto);
        // On platforms whose ChaveReferenciaProduto is not "R", the SKU reference follows the
        // product code, in the same way the insert derives it. On "R" platforms the reference is
        // kept.
        _SkuProdutoECommerce.Referencia = (!string.IsNullOrEmpty(dados.DadosProduto!.CodigoProduto) && _SkuProdutoECommerce.PlataformaECommerce.ChaveReferenciaProduto != "R" ? dados.DadosProduto!.CodigoProduto : _SkuProdutoECommerce.Referencia);
        // From here on, null keeps the stored value, and any sent value, including 0, replaces it.
        _SkuProdutoECommerce.Preco = (dados.DadosProduto!.Preco == null ? _SkuProdutoECommerce.Preco : dados.DadosProduto!.Preco!.Value);
        _SkuProdutoECommerce.PrecoDeLista = (dados.DadosProduto!.PrecoLista == null ? _SkuProdutoECommerce.PrecoDeLista : dados.DadosProduto!.PrecoLista);
        _SkuProdutoECommerce.PercentualAcrescimoPrecoLista = (dados.DadosProduto!.PercentualAcrescimoPrecoLista == null ? _SkuProdutoECommerce.PercentualAcrescimoPrecoLista : dados.DadosProduto!.PercentualAcrescimoPrecoLista);
        _SkuProdutoECommerce.Altura = (dados.DadosProduto!.Altura == null ? _SkuProdutoECommerce.Altura : dados.DadosProduto!.Altura);
        _SkuProdutoECommerce.Comprimento = (dados.DadosProduto!.Comprimento == null ? _SkuProdutoECommerce.Comprimento : dados.DadosProduto!.Comprimento);
        _SkuProdutoECommerce.Largura = (dados.DadosProduto!.Largura == null ? _SkuProdutoECommerce.Largura : dados.DadosProduto!.Largura);
        _SkuProdutoECommerce.PesoKilos = (dados.DadosProduto!.PesoKg == null ? _SkuProdutoECommerce.PesoKilos : dados.DadosProduto!.PesoKg);
        _SkuProdutoECommerce.PesoCubico = (dados.DadosProduto!.PesoCubico == null ? _SkuProdutoECommerce.PesoCubico : dados.DadosProduto!.PesoCubico);
        // Unidade is trimmed when sent, so blank text stores an empty unit.
        _SkuProdutoECommerce.Unidade = (dados.DadosProduto!.Unidade != null ? dados.DadosProduto!.Unidade!.Trim() : _SkuProdutoECommerce.Unidade);
        _SkuProdutoECommerce.AlturaReal = (dados.DadosProduto!.AlturaReal == null ? _SkuProdutoECommerce.AlturaReal : dados.DadosProduto!.AlturaReal);
        _SkuProdutoECommerce.ComprimentoReal = (dados.DadosProduto!.ComprimentoReal == null ? _SkuProdutoECommerce.ComprimentoReal : dados.DadosProduto!.ComprimentoReal);
        _SkuProdutoECommerce.LarguraReal = (dados.DadosProduto!.LarguraReal == null ? _SkuProdutoECommerce.LarguraReal : dados.DadosProduto!.LarguraReal);
        _SkuProdutoECommerce.PesoRealKilos = (dados.DadosProduto!.PesoRealKg == null ? _SkuProdutoECommerce.PesoRealKilos : dados.DadosProduto!.PesoRealKg);

        dbContext.Update(_SkuProdutoECommerce);
        // Saved right away, before the caller changes and saves the product fields.
        dbContext.SaveChanges();
        
        return _SkuProdutoECommerce;
    }

    #endregion Métodos
}
