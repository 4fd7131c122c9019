/*
 * Decides whether an order item may be added to a load (carga) and, when it may not, says why.
 * Executar first runs input and existence checks through a validation pipeline and returns a
 * failure with error code E000A if any check fails. It then applies business rules in
 * _ContinuarAposValidacoes: matching delivery type, the item's current load, lot and expiry
 * reservation, and express separation. Each rule either returns an Output with a Motivo or falls
 * through, ending in PodeIncluir = true. Item, load and user lookups are memoized delegates,
 * called once while validating and again while applying the rules.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Empresa;
using Enterprise.Utils;
using Enterprise.UseCases.Usuario;

namespace Enterprise.UseCases.Carga;

public class ValidarInclusaoItemCarga : IValidarInclusaoItemCarga
{
    /// <summary>
    /// Two kinds of "no" come back: invalid or missing data gives a Falha, while a business refusal
    /// gives a Sucesso whose Output has PodeIncluir false and a Motivo.
    /// </summary>
    public ResultadoOperacao<ValidarInclusaoItemCarga.Output> Executar(ValidarInclusaoItemCarga.Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
    {
        try
        {
            // The rules below dereference the lookups with '!', so they must not run unless every
            // existence check here has passed.
            if (!_ExecutarValidacoes(input, dbContext, obterDadosUsuario, out var erroSistema)) return ResultadoOperacao<Output>.Falha(erroSistema!);

            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, obterDadosUsuario));
        }
        catch (Exception excecao)
        {
            // Any exception from validation, lookups or parameter reads becomes a failed
            // ResultadoOperacao instead of propagating to the caller.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
        }
    }

    private static bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario, out ErroSistema? erroSistema)
    {
        // The null check comes first, so the later lambdas can read input fields; the cheap range
        // checks come before the database lookups.
        var validacao = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p is not null, "Dados de entrada inválidos.")
            .Adicionar(p => p.NumeroItem > 0, p => $"Campo \"NumeroItem\" é obrigatório.")
            .Adicionar(p => p.NumeroCarga > 0, p => $"Campo \"NumeroCarga\" é obrigatório.")
            .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1, p => $"ID [{p.UsuarioOid}] do usuário é inválido.")
            .Adicionar(p => _ObterDadosItem((p.NumeroItem, dbContext)) is not null, p => $"Item ID [{p.NumeroItem}] não encontrado.")
            .Adicionar(p => _ObterDadosCarga((p.NumeroCarga, dbContext)) is not null, p => $"Carga [{p.NumeroCarga}] não encontrada.")
            .Adicionar(p => _ObterDadosUsuario((p.UsuarioOid, dbContext, obterDadosUsuario)) is not null, p => $"Usuário ID [{p.UsuarioOid}] não encontrado.")
            .Executar();

        if (!validacao.DadosValidos)
        {
            // The pipeline's message is placed into the E000A template through the "%mensagem"
            // key.
            erroSistema = new()
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new() { ["%mensagem"] = validacao.Mensagem })
            };
            return false;
        }

        erroSistema = null;
        return true;
    }

    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
    {
        var dadosItem = _ObterDadosItem((input.NumeroItem, dbContext))!;
        var dadosCarga = _ObterDadosCarga((input.NumeroCarga, dbContext))!;
        var dadosUsuario = _ObterDadosUsuario((input.UsuarioOid, dbContext, obterDadosUsuario))!;

        // The comparison ignores case, so "e" and "E" match; two null types compare as equal,
        // while null against a value does not.
        if (String.Compare(dadosCarga.TipoEntrega, dadosItem.TipoEntrega, true) != 0)
        {
            return new Output
            {
                Motivo = "Tipo de entrega diferente dos itens da carga informada."
            };
        }

        // Only an item already in a different load is checked here; an item already in the
        // requested load skips this block.
        if (dadosItem.Carga is not null && dadosItem.Carga.NumeroCarga != input.NumeroCarga)
        {
            // The item is refused if the old load is in the same branch, if it has no
            // DataFaturamento, or if the company parameter is not "S". Example: a different
            // branch, an invoice date and "S" pass; the same setup without a date is refused.
            if (String.Compare(dadosItem.Carga.CodigoFilial, dadosCarga.CodigoFilial) == 0 ||
                (!dadosItem.Carga.DataFaturamento.HasValue || !_ObterParametroAdotarModalidadeCompletaProcessoMontagemCarga(dadosUsuario.OidEmpresa, dbContext)))
            {
                return new Output
                {
                    Motivo = "Item já se encontra em outra carga. Deve ser realizada a exclusão do item da carga atual antes da inclusão em uma nova carga."
                };
            }
        }

        // The lot and expiry checks apply only when the company works with lot/tonality control;
        // the two sub-rules read branch-level parameters.
        if (_ObterParametroTrabalhaControleLotesTonalidades(dadosUsuario.OidEmpresa, dbContext))
        {
            // For a lot-controlled item, the branch parameter must require lot selection and the
            // item must have no reservation before the item is refused.
            if (dadosItem.ControlaLote && _ObterParametroObrigatorioSelecionarLoteAntesMontagemCarga(dadosUsuario.OidFilial, dbContext) &&
                !_VerificarLoteReservado(dadosItem, dbContext))
            {
                return new Output
                {
                    Motivo = "Produto sem reserva de lote, não pode ser incluído na carga."
                };
            }

            // Same rule as above for items with expiry control, using its own branch parameter and
            // the same reservation lookup.
            if (dadosItem.ControlaValidade && _ObterParametroObrigatorioSelecionarLoteValidadeAntesMontagemCarga(dadosUsuario.OidFilial, dbContext) &&
                !_VerificarLoteReservado(dadosItem, dbContext))
            {
                return new Output
                {
                    Motivo = "Produto sem reserva de lote, não pode ser incluído na carga."
                };
            }
        }

        // Applies only to delivery type "E" (any case), at a branch with express dispatch
        // configured, for an item already in express separation.
        if (String.Compare(dadosItem.TipoEntrega, "E", true) == 0 && _VerificarTrabalhaEntregaExpedicaoExpressa(dadosUsuario.OidFilial, dbContext) &&
            _VerificarItemProcessoSeparacaoExpressa(dadosItem, dbContext))
        {
            return new Output
            {
                Motivo = "Item em processo de separação expressa na expedição. A montagem da carga deverá ser realizada através da rotina de Monitoramento de Entrega Expedição Expressa."
            };
        }

        // Reached only when no rule above returned a refusal.
        return new Output
        {
            PodeIncluir = true
        };
    }

    private static bool _VerificarLoteReservado(DadosItem dadosItem, EnterpriseDBContext dbContext)
    {
        // Any reservation row for the item counts; quantity and lot are not checked.
        return dbContext.ReservasLotesProdutos
                        .Where(p => p.Item == dadosItem.NumeroItem)
                        .Any();
    }

    /// <summary>
    /// Returns true for any non-blank parameter value, unlike the other parameter reads, which need
    /// "S": "N" enables it here.
    /// </summary>
    private static bool _VerificarTrabalhaEntregaExpedicaoExpressa(int filialOid, EnterpriseDBContext dbContext)
    {
        ObterParametroInput parametroInput = new()
        {
            NomeInterno = "TRABALHA_EXPEDICAO_EXPRESSA_MODALIDADES",
            OidItem = filialOid
        };

        var parametroOutput = new ObterParametros()
                                .Executar(parametroInput, dbContext, true)
                                .RBang();

        string? valorParametro = parametroOutput?.Valor;

        if (valorParametro is not null && !String.IsNullOrWhiteSpace(valorParametro))
        {
            return true;
        }

        return false;
    }

    private static bool _VerificarItemProcessoSeparacaoExpressa(DadosItem dadosItem, EnterpriseDBContext dbContext)
    {
        // Any row for the item in ControlesSeparacoesExpressas means the item is in express
        // separation.
        return dbContext.ControlesSeparacoesExpressas
                        .Where(p => p.Item == dadosItem.NumeroItem)
                        .Any();
    }

    /// <summary>
    /// Company-level flag, true only for "S" in any case; a missing parameter or value gives false.
    /// </summary>
    private static bool _ObterParametroAdotarModalidadeCompletaProcessoMontagemCarga(int empresaOid, EnterpriseDBContext dbContext)
    {
        ObterParametroInput parametroInput = new()
        {
            NomeInterno = Parametros.NucleoComercial.Empresa.ADOTAR_MONTAGEM_CARGA_COMPLETA,
            OidItem = empresaOid
        };

        var parametroOutput = new ObterParametros()
                                .Executar(parametroInput, dbContext, true)
                                .RBang();

        string? valorParametro = parametroOutput?.Valor;

        if (valorParametro is not null && String.Compare(valorParametro, "S", true) == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Company-level flag read with OidEmpresa; it gates both lot and expiry checks.
    /// </summary>
    private static bool _ObterParametroTrabalhaControleLotesTonalidades(int empresaOid, EnterpriseDBContext dbContext)
    {
        ObterParametroInput parametroInput = new()
        {
            NomeInterno = Parametros.SistemaVendas.Empresa.CONTROLE_LOTE_TONALIDADE,
            OidItem = empresaOid
        };

        var parametroOutput = new ObterParametros()
                                .Executar(parametroInput, dbContext, true)
                                .RBang();

        string? valorParametro = parametroOutput?.Valor;

        if (valorParametro is not null && String.Compare(valorParametro, "S", true) == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Branch-level flag, keyed by OidFilial, unlike the two company flags above.
    /// </summary>
    private static bool _ObterParametroObrigatorioSelecionarLoteAntesMontagemCarga(int filialOid, EnterpriseDBContext dbContext)
    {
        ObterParametroInput parametroInput = new()
        {
            NomeInterno = Parametros.Faturamento.Filial.OBRIGATORIO_SELECIONAR_LOTES_ANTES_MONTAGEM_CARGA,
            OidItem = filialOid
        };

        var parametroOutput = new ObterParametros()
                                .Executar(parametroInput, dbContext, true)
                                .RBang();

        string? valorParametro = parametroOutput?.Valor;

        if (valorParametro is not null && String.Compare(valorParametro, "S", true) == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Branch-level flag for expiry-controlled items, looked up by its literal internal name.
    /// </summary>
    private static bool _ObterParametroObrigatorioSelecionarLoteValidadeAntesMontagemCarga(int filialOid, EnterpriseDBContext dbContext)
    {
        ObterParametroInput parametroInput = new()
        {
            NomeInterno = "OBRIGATORIO_SELECIONAR_LOTE_VALIDADE_ANTES_MONTAGEM_CARGA",
            OidItem = filialOid
        };

        var parametroOutput = new ObterParametros()
                                .Executar(parametroInput, dbContext, true)
                                .RBang();

        string? valorParametro = parametroOutput?.Valor;

        if (valorParametro is not null && String.Compare(valorParametro, "S", true) == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Builds the load summary from invoiced items joined to their order items; branch and delivery
    /// type come from the first row of the group. It returns null when no invoiced item carries the
    /// load number, which fails validation as "Carga não encontrada".
    /// </summary>
    private static readonly Func<(int NumeroCarga, EnterpriseDBContext dbContext), DadosCarga?> _ObterDadosCarga = new MemoizeOneArgument<(int NumeroCarga, EnterpriseDBContext dbContext), DadosCarga?>((p) =>
    {
        var (numeroCarga, dbContext) = p;

        return dbContext.ItensFaturados
                        .Join(dbContext.ItensPedidos,
                              a => a.Item,
                              b => b.NumeroItem,
                              (a, b) => new { ItemFaturado = a, ItemPedido = b })
                        .Where(p => p.ItemFaturado.NumeroCarga == numeroCarga)
                        .GroupBy(p => p.ItemFaturado.NumeroCarga)
                        .Select(p => new DadosCarga()
                        {
                            NumeroCarga = p.Key,
                            CodigoFilial = p.First().ItemFaturado.CodigoFilial,
                            TipoEntrega = p.First().ItemPedido.TipoEntrega
                        })
                        .FirstOrDefault();
    }).Memoize();

    /// <summary>
    /// The item must have a stock row for its product and branch, or the result is null and
    /// validation reports "Item não encontrado".
    /// </summary>
    private static readonly Func<(int NumeroItem, EnterpriseDBContext dbContext), DadosItem?> _ObterDadosItem = new MemoizeOneArgument<(int NumeroItem, EnterpriseDBContext dbContext), DadosItem?>((p) =>
    {
        var (numeroItem, dbContext) = p;

        return dbContext.ItensPedidos
                        .Join(dbContext.ItensFiliaisEstoque,
                              a => new { CodigoProduto = a.CodigoProduto, CodigoFilial = a.CodigoFilial },
                              b => new { CodigoProduto = b.CodigoProduto, CodigoFilial = b.CodigoFilial },
                              (a, b) => new { ItemPedido = a, ItemFilialEstoque = b })
                        .SelectMany(p => dbContext.ItensFaturados
                                                  .Where(q => q.Item == p.ItemPedido.NumeroItem)
                                                  .Where(q => p.ItemPedido.SituacaoFaturamento == 0 || q.DataFaturamento == null)
                                                  .Take(1)
                                                  .DefaultIfEmpty(),
                                    (a, b) => new { a.ItemPedido, a.ItemFilialEstoque, ItemFaturado = b })
                        .Where(p => p.ItemPedido.NumeroItem == numeroItem)
                        .Select(p => new DadosItem()
                        {
                            NumeroItem = p.ItemPedido.NumeroItem,
                            TipoEntrega = p.ItemPedido.TipoEntrega,
                            Carga = p.ItemFaturado == null ? null : new DadosItemCarga()
                            {
                                NumeroCarga = p.ItemFaturado.NumeroCarga,
                                CodigoFilial = p.ItemFaturado.CodigoFilial,
                                DataFaturamento = p.ItemFaturado.DataFaturamento
                            },
                            ControlaLote = p.ItemFilialEstoque.ControlaLote == true,
                            ControlaValidade = p.ItemFilialEstoque.ControlaValidade == true
                        })
                        .FirstOrDefault();
    }).Memoize();

    /// <summary>
    /// Wraps the user service: any non-SUCCESSO status yields null, which validation reports as
    /// "Usuário não encontrado".
    /// </summary>
    private static readonly Func<(int UsuarioOid, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario), ObterDadosUsuarioOutput?> _ObterDadosUsuario = new MemoizeOneArgument<(int UsuarioOid, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario), ObterDadosUsuarioOutput?>((input) =>
    {
        var (usuarioOid, dbContext, obterDadosUsuario) = input;

        var resultado = obterDadosUsuario.Executar(usuarioOid, dbContext);

        if (resultado.Status == StatusOperacao.SUCESSO)
        {
            return resultado.Resultado;
        }

        return null;
    }).Memoize();

    /// <summary>
    /// Every field must be positive; UsuarioOid must also pass the range rule in validation.
    /// </summary>
    public record Input
    {
        public int NumeroItem { get; set; }
        public int NumeroCarga { get; set; }
        public int UsuarioOid { get; set; }
    }

    public record Output
    {
        /// <summary>
        /// Defaults to false, so each refusal only needs to set Motivo.
        /// </summary>
        public bool PodeIncluir { get; set; }
        public string? Motivo { get; set; }
    }

    private record DadosCarga
    {
        public int NumeroCarga { get; set; }
        public string? TipoEntrega { get; set; }
        public string? CodigoFilial { get; set; }
    }

    private record DadosItem
    {
        public int NumeroItem { get; set; }
        public string? TipoEntrega { get; set; }
        public DadosItemCarga? Carga { get; set; }
        public bool ControlaLote { get; set; }
        public bool ControlaValidade { get; set; }
    }

    /// <summary>
    /// The item's existing load, used to tell a move between loads from a repeated inclusion in the
    /// same load.
    /// </summary>
    public record DadosItemCarga
    {
        public int NumeroCarga { get; set; }
        public string? CodigoFilial { get; set; }
        public DateTime? DataFaturamento { get; set; }
    }
}
