using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.DadoAdicional;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.Utils;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.ControleLiberacao;

/// <summary>
/// Libera automaticamente a entrega dos pedidos vinculados as contas a receber
/// recem-quitadas por uma baixa (PA 488725 - Liberacao Automatica de Entrega de
/// Pedidos).
///
/// Quando a baixa DEIXA uma conta a receber em situacao FATURADA (2346) - ou seja,
/// a quitou integralmente -, o sistema verifica o pedido de origem e, se ele tiver
/// itens pendentes de entrega (SituacaoFaturamento = 0), grava o registro de
/// liberacao (ControleLiberacao).
///
/// A rotina so atua quando o tipo de documento da conta esta na lista de exigencia
/// de liberacao (definicao 38934) e quando os parametros
/// UTILIZA_LIBERACAO_ENTREGA_TESOURARIA e LIBERAR_AUTOMATICAMENTE_ENTREGA_PEDIDOS
/// estao ativos. Falhou? Registra OcorrenciaSistema e segue - nunca bloqueia a
/// baixa. E idempotente: nao duplica nem reabre liberacao de entrega de pedidos.
/// </summary>
public class LiberarEntregaPedidosAposBaixaCr
{
    private readonly Log log = new("LiberarEntregaPedidosAposBaixaCr");

    private const int RDEFINICAO_TIPO_DOCUMENTO_EXIGE_LIBERACAO = 38934;
    private const int TIPO_LIBERACAO_ENTREGA = 38935;
    private const string CODIGO_SENHA_LIBERACAO = "XXX";
    /// <summary>
    /// Compared against ItemPedido.SituacaoFaturamento; an item with this value counts as still
    /// pending delivery.
    /// </summary>
    private static readonly decimal SITUACAO_FATURAMENTO_PENDENTE = 0m; // ItemPedido nao entregue / nao faturado
    private const string HISTORICO_PEDIDO = "Liberação de entrega realizada automaticamente após a quitação integral das contas a receber vinculadas ao pedido.";
    private const string SISTEMA_OCORRENCIA = "API Enterprise - Liberacao automatica de entrega de pedidos";

    public record Input
    {
        public IList<int> OidsContasAReceber { get; set; }
        public OrigemBaixa Origem { get; set; }
        public UsuarioLogado Usuario { get; set; }
    }

    public record Output
    {
        public IList<int> PedidosLiberados { get; set; }

        public Output()
        {
            PedidosLiberados = new List<int>();
        }
    }

    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
    {
        var output = new Output();

        try
        {
            // Null input or an intercompany settlement returns success with an empty list.
            if (input == null || input.Origem == OrigemBaixa.Intercompany)
            {
                return ResultadoOperacao<Output>.Sucesso(output);
            }

            // A null list becomes empty, non-positive oids are dropped and duplicates removed,
            // e.g. [5, 0, 5, -1, 9] -> [5, 9].
            var oidsContasAReceber = (input.OidsContasAReceber ?? new List<int>())
                .Where(o => o > 0).Distinct().ToList();

            foreach (var oidConta in oidsContasAReceber)
            {
                try
                {
                    _ProcessarContaAReceber(oidConta, input, dbContext, output.PedidosLiberados);
                }
                catch (Exception ex)
                {
                    _RegistrarOcorrencia(dbContext, input, oidConta, null,
                        "Processamento da conta a receber", ex.Message);
                }
            }

            // Success is returned whether or not individual accounts failed; failures show up only
            // as occurrences and logs.
            return ResultadoOperacao<Output>.Sucesso(output);
        }
        catch (Exception ex)
        {
            // Oid 0 marks a failure not tied to a single account. PedidosLiberados then holds only
            // the orders released before the failure.
            _RegistrarOcorrencia(dbContext, input, 0, null,
                "Rotina de liberacao automatica de entrega", ex.Message);
            // The caller always receives success, so this routine can never make the settlement
            // fail.
            return ResultadoOperacao<Output>.Sucesso(output);
        }
    }

    /// <summary>
    /// Avalia uma conta a receber individualmente.
    /// </summary>
    private void _ProcessarContaAReceber(int oidConta, Input input,
        EnterpriseDBContext dbContext, IList<int> pedidosLiberados)
    {
        // Releitura no banco: a situacao da baixa aparece aqui como
        // transacao ja commitada.
        var cr = dbContext.ContasAReceber.FirstOrDefault(c => c.Oid == oidConta);
        // A missing or not-yet-paid account returns without an occurrence; only accounts this call
        // finds PAGO go further.
        if (cr == null || cr.SituacaoOid != Oids.Oid.Categoria.SituacaoContasReceberPagar.PAGO)
        {
            return; // baixa parcial: aguarda nova execucao com o evento Quitada
        }

        if (!_TipoDocumentoExigeLiberacao(cr.TipoOid, dbContext))
        {
            return;
        }


        // Numero e filial do pedido: VendaRegistradaCaixa
        var venda = dbContext.VendasRegistradasCaixa
            .Where(v => v.OidDocumentoOrigem == cr.DocumentoDeOrigemAReceberOid)
            .Select(v => new { v.NumeroPedido, v.CodigoFilial })
            .FirstOrDefault();

        // Unlike the silent returns above, a qualifying account with no matching sale is recorded
        // as an occurrence.
        if (venda == null)
        {
            _RegistrarOcorrencia(dbContext, input, cr.Oid, cr.Codigo,
                "Localizacao do pedido",
                $"Pedido nao localizado para o documento de origem [{cr.DocumentoDeOrigemAReceberOid}].");
            return;
        }

        // Both parameters are read for the order's branch, so they can only be checked after the
        // sale has been found.
        if (!_ParametroAtivado("LIBERAR_AUTOMATICAMENTE_ENTREGA_PEDIDOS", venda.CodigoFilial, dbContext))
        {
            return;
        }

        if (!_ParametroAtivado("UTILIZA_LIBERACAO_ENTREGA_TESOURARIA", venda.CodigoFilial, dbContext))
        {
            return;
        }

        // Idempotencia: ja liberado nesta execucao (outra conta do mesmo pedido)
        // ou liberado por outro caminho -> nao repete nem sobrescreve
        if (pedidosLiberados.Contains(venda.NumeroPedido) || _ExisteLiberacaoPrevia(venda.NumeroPedido, dbContext))
        {
            return;
        }

        // Outra(s) parcela(s) do documento com tipo que exige liberacao ainda pendente?
        if (_ExisteParcelaExigentePendente(cr.DocumentoDeOrigemAReceberOid, dbContext))
        {
            return;
        }

        // Criterio de negocio: o unico criterio e item do pedido pendente
        // de entrega (SituacaoFaturamento = 0).
        if (!_ExisteItemPendenteEntrega(venda.NumeroPedido, dbContext))
        {
            return;
        }

        _EfetivarLiberacao(cr, venda.NumeroPedido, venda.CodigoFilial, input, dbContext);
        // Added only after _EfetivarLiberacao returns, so if it throws, another account of the
        // same order in this call can still try again.
        pedidosLiberados.Add(venda.NumeroPedido);
    }

    /// <summary>
    /// Verifica exigencia do tipo de documento pelo dado adicional da definicao
    /// 38934 para o tipo de documento: ValorTexto comecando com "S".
    /// </summary>
    private static bool _TipoDocumentoExigeLiberacao(int tipoDocumentoOid, EnterpriseDBContext dbContext)
    {
        var resultado = new ObterValorDadoAdicional().Executar(
            new ObterValorDadoAdicionalInput
            {
                RDefinicao = RDEFINICAO_TIPO_DOCUMENTO_EXIGE_LIBERACAO,
                RItem = tipoDocumentoOid
            }, dbContext, true);

        // A failed read counts as "not required", so the account is skipped without recording
        // anything.
        if (resultado.Status != StatusOperacao.SUCESSO)
        {
            return false;
        }

        return _IniciaComS(resultado.Resultado?.ValorTexto);
    }

    /// <summary>
    /// Le parametro por nome interno na filial do pedido. So aplica quando o
    /// valor do parametro comeca com "S".
    /// </summary>
    private static bool _ParametroAtivado(string nomeInterno, string codigoFilial, EnterpriseDBContext dbContext)
    {
        var resultado = new ObterParametros().Executar(
            new ObterParametroInput
            {
                NomeInterno = nomeInterno,
                CodigoFilial = codigoFilial
            }, dbContext, true);

        if (resultado.Status != StatusOperacao.SUCESSO)
        {
            return false;
        }

        return _IniciaComS(resultado.Resultado?.Valor);
    }

    /// <summary>
    /// Indica se o pedido ja possui liberacao registrada para entrega (CONTROLELIB).
    /// </summary>
    private static bool _ExisteLiberacaoPrevia(int numeroPedido, EnterpriseDBContext dbContext)
    {
        return dbContext.ControleLiberacoes
            .Any(c => c.NumeroPedido == numeroPedido && c.TipoLiberacao == TIPO_LIBERACAO_ENTREGA);
    }

    /// <summary>
    /// Verifica se o documento tem outra conta a receber com tipo exigente que ainda
    /// nao esta em situacao final (FATURADA/CANCELADA).
    /// </summary>
    private static bool _ExisteParcelaExigentePendente(int documentoDeOrigemOid, EnterpriseDBContext dbContext)
    {
        // Not executed on its own; it is composed into the query below as a subquery. Only
        // ValorTexto starting with "S" or "s" counts here, with no trimming of leading spaces.
        var tiposExigentes = dbContext.Aditivos
            .Where(a => a.Oid != 7
                     && a.DadoAdicionalOid == RDEFINICAO_TIPO_DOCUMENTO_EXIGE_LIBERACAO
                     && (a.ValorTexto.StartsWith("S") || a.ValorTexto.StartsWith("s")))
            .Select(a => a.ItemOid);

        return dbContext.ContasAReceber
            .Any(c => c.DocumentoDeOrigemAReceberOid == documentoDeOrigemOid
                   && c.SituacaoOid != Oids.Oid.Categoria.SituacaoContasReceberPagar.PAGO
                   && c.SituacaoOid != Oids.Oid.Categoria.SituacaoContasReceberPagar.CANCELADO
                   && tiposExigentes.Contains(c.TipoOid));
    }

    /// <summary>
    /// Criterio de negocio: ha item do pedido pendente de entrega
    /// (SituacaoFaturamento = 0). Somente leitura de negocio.
    /// </summary>
    private static bool _ExisteItemPendenteEntrega(int numeroPedido, EnterpriseDBContext dbContext)
    {
        return dbContext.ItensPedidos
            .Any(i => i.NumeroPedido == numeroPedido
                   && i.SituacaoFaturamento == SITUACAO_FATURAMENTO_PENDENTE);
    }

    /// <summary>
    /// Grava o registro de liberacao de entrega: ControleLiberacao + HistoricoPedido
    /// + LogsDeOperacao.
    /// </summary>
    private void _EfetivarLiberacao(ContaAReceber cr, int numeroPedido, string codigoFilial,
        Input input, EnterpriseDBContext dbContext)
    {
        // The same timestamp is used for the liberation record and its operation log.
        var dataHoraBD = new ObterDataHoraBD().Executar(dbContext); // BD e relogio de negocio
        var oidUsuario = _ObterOidUsuario(input);

        var novaLiberacao = new Enterprise.Models.ControleLiberacao
        {
            NumeroPedido = numeroPedido,
            ItemOid = 7,
            TipoLiberacao = TIPO_LIBERACAO_ENTREGA,
            CodigoSenhaLiberacao = CODIGO_SENHA_LIBERACAO,
            AtualizadoEm = dataHoraBD
        };
        dbContext.ControleLiberacoes.Add(novaLiberacao);

        var geracaoHistorico = new Enterprise.UseCases.HistoricoPedido.GerarHistoricoPedido().Executar(
            new Enterprise.UseCases.HistoricoPedido.GerarHistoricoPedidoInput
            {
                NumeroPedido = numeroPedido,
                Historico = HISTORICO_PEDIDO,
                OidUsuario = oidUsuario,
                DbContext = dbContext
            });

        if (geracaoHistorico.Status != StatusOperacao.SUCESSO)
        {
            dbContext.DisposeEntity(novaLiberacao);
            // The exception reaches the per-account catch in Executar, which records an occurrence
            // and moves on to the next account.
            throw new Exception($"Falha ao gravar o historico do pedido [{numeroPedido}]: " +
                                $"{geracaoHistorico.Erro?.Mensagem}");
        }

        // LogOperCad separado (TRY proprio): excecao aqui dispara OcorrenciaSistema
        // com a mensagem tecnica real.
        try
        {
            _GravarLogOperacao(cr, numeroPedido, codigoFilial, dataHoraBD, oidUsuario, dbContext);
        }
        catch (Exception ex)
        {
            _RegistrarOcorrencia(dbContext, input, cr.Oid, cr.Codigo,
                "Gravacao do LogOperCad", ex.Message);
        }
    }

    /// <summary>
    /// Grava o log de operacao (LogsDeOperacao) a cada liberacao automatica de
    /// entrega: Oid via GerarOid, Data via ObterDataHoraBD, CodigoOperacao "I".
    /// </summary>
    private static void _GravarLogOperacao(ContaAReceber cr, int numeroPedido, string codigoFilial,
        DateTime dataHoraBD, int oidUsuario, EnterpriseDBContext dbContext)
    {
        var logOperacao = new Enterprise.Models.LogOperacao
        {
            Oid = new GerarOid().Executar<Enterprise.Models.LogOperacao>(dbContext),
            Data = dataHoraBD,
            UsuarioOid = oidUsuario,
            CodigoOperacao = "I",             // inclusao
            Arquivo = "CONTROLELIB",
            Sistema = "API",                  // gerado pela rotina da API
            CodigoFilial = codigoFilial,
            NumeroDocumento = cr.Codigo,      // codigo da conta a receber da baixa
            ClienteOid = cr.ClienteOid,
            Referencia = $"Liberação de entrega realizada automaticamente para pedido {numeroPedido}",
            HistoricoAlteracao = "Inclusão automática de liberação de entrega após quitação integral do pedido"
        };

        dbContext.LogsDeOperacao.Add(logOperacao);
        // This is the only SaveChanges in the class, so it also commits the ControleLiberacao
        // added in _EfetivarLiberacao and anything GerarHistoricoPedido staged on the same
        // context.
        dbContext.SaveChanges();
    }

    /// <summary>
    /// Log sempre: Log.Error + OcorrenciaSistema.
    /// Falha ao gravar a propria OcorrenciaSistema so gera Log - nao propaga.
    /// </summary>
    private void _RegistrarOcorrencia(EnterpriseDBContext dbContext, Input input,
        int oidConta, string codigoConta, string etapa, string mensagemTecnica)
    {
        // With null input the origin is written as "-".
        var origem = input?.Origem.ToString() ?? "-";
        var texto =
            $"Liberacao automatica de entrega - PA 488725 - origem {origem}. " +
            $"Conta a receber: codigo [{codigoConta ?? "-"}], oid [{oidConta}]. " +
            $"Etapa: {etapa}. Mensagem: {mensagemTecnica}.";

        log.Error(texto);

        // A failure to write the occurrence is only logged, so this method never throws a database
        // error back into the catch blocks that call it.
        try
        {
            var dataHoraBD = new ObterDataHoraBD().Executar(dbContext);
            var parametros = new List<ParametroSQL>
            {
                ParametroSQL.Criar("@sistema", SISTEMA_OCORRENCIA),
                ParametroSQL.Criar("@versao", ObterVersao._() ?? ""),
                ParametroSQL.Criar("@texto", texto),
                ParametroSQL.Criar("@usuario", input?.Usuario?.Nome ?? ""),
                ParametroSQL.Criar("@dataHora", dataHoraBD)
            };

            ExecutarSQL.Executar(dbContext,
                "INSERT INTO OcorrenciaSistema (SISTEMA, VERSAO, TEXTO, USUARIO, DATAHORA) VALUES (@sistema, @versao, @texto, @usuario, @dataHora)", parametros);
        }
        catch (Exception ex)
        {
            log.Error($"Falha ao registrar OcorrenciaSistema (PA 488725): {ex.Message}");
        }
    }

    /// <summary>
    /// Oid do usuario para gravar o historico: usuario informado na baixa;
    /// se nao vier ou nao for positivo, usuario 7.
    /// </summary>
    private static int _ObterOidUsuario(Input input)
    {
        var oid = input?.Usuario?.OidUsuario ?? 0;

        return oid > 0? oid : 7;
    }

    private static bool _IniciaComS(string valor)
    {
        // Leading spaces are skipped and case is ignored, e.g. "  sim" -> true; null, blank or "N"
        // -> false.
        return !string.IsNullOrWhiteSpace(valor) && valor.TrimStart().ToUpper().StartsWith("S");
    }
}
