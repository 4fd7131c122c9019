/*
 * Prepares one fiscal note, identified by NumOrd, for printing by the DANFE monitor. It validates
 * the request, updates the note inside a transaction, then chooses a layout, a copy count and a
 * printer, and renders either ZPL bytes or a PDF. Executar runs the validation pipeline first.
 * Only when it passes does _ContinuarAposValidacoes open the transaction, run the two update steps
 * and commit, and only after the commit does it route and generate. _Rotear rebuilds the routing
 * decision from branch parameters on every call, while the layout decision and the user's printer
 * are cached per Input instance in two ConditionalWeakTable fields.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Enterprise.Datasets.Danfe;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.MonitorImpressaoDanfe
{
    public class PrepararDanfeParaImpressao
    {
        /// <summary>
        /// Anchored to the start of the text, so only a number at the very beginning is taken;
        /// digits later in the text are ignored.
        /// </summary>
        private const string PadraoDoNumeroNoInicio = "^\\d+";

        private static readonly Log Log = new Log(nameof(PrepararDanfeParaImpressao));

        /// <summary>
        /// ConditionalWeakTable compares keys by reference, not by the record's value equality. Two
        /// equal Input objects therefore each get their own entry, and an entry disappears once its
        /// Input is garbage-collected.
        /// </summary>
        private static readonly ConditionalWeakTable<PrepararDanfeParaImpressao.Input, ResolverLeiauteDanfe.Decisao> _leiautePorEntrada =
            new ConditionalWeakTable<PrepararDanfeParaImpressao.Input, ResolverLeiauteDanfe.Decisao>();

        /// <summary>
        /// Validation failures return before any transaction is opened. An exception thrown
        /// anywhere afterwards reaches the catch, which rolls back the transaction and turns the
        /// exception into an error result instead of letting it propagate.
        /// </summary>
        public ResultadoOperacao<Output> Executar(
            Input input,
            EnterpriseDBContext dbContext,
            ITransactionContext transacao)
        {
            try
            {
                var resultadoValidacao = _ExecutarValidacoes(input, dbContext);

                if (!resultadoValidacao.DadosValidos)
                {
                    return ErrosMonitorImpressaoDanfe.FalhaDeValidacao<Output, Input>(resultadoValidacao);
                }

                return _ContinuarAposValidacoes(input, dbContext, transacao);
            }
            catch (Exception excecao)
            {
                transacao.Rollback();
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
            }
        }

        /// <summary>
        /// Rules are listed in dependency order. The note-existence rule comes before the printer,
        /// branch and layout rules because _Rotear dereferences the note without a null check. A
        /// request fails E0021 only when no printer resolves without a model and the landscape
        /// fallback does not apply either. The landscape fallback needs three things: a landscape
        /// printer, an existing note and a routed model that maps to Paisagem.
        /// </summary>
        public ResultadoValidacao<Input> _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, ErrosMonitorImpressaoDanfe.DadosDeEntradaNaoInformados)
                .Adicionar(p => p.NumOrd > 0, ErrosMonitorImpressaoDanfe.NumOrdInvalido)
                .Adicionar(p => p.Renderizador != null, ErrosMonitorImpressaoDanfe.RenderizadorNaoInformado)
                .Adicionar(p => _ObterNota(p.NumOrd, dbContext) != null,
                    p => ErrosMonitorImpressaoDanfe.Mensagem(
                        "E0020",
                        ("%mensagem", ErrosMonitorImpressaoDanfe.NotaNaoExisteEmSaidaNemEntrada(p.NumOrd))),
                    "E0020")

                // P16: a nota que esta decisão bloquearia nunca conclui a impressão; ela so
                // se repetiria a cada tentativa do monitor sem avançar.
                .Adicionar(
                    p => !string.IsNullOrEmpty(_ResolverImpressora(p, dbContext, null)) ||
                         (!string.IsNullOrWhiteSpace(p.ImpressoraPadraoPaisagem) &&
                          _NotaExiste(p, dbContext) &&
                          ModeloDanfeUtil.ModeloDoCaminhoAtual(_Rotear(p, dbContext).Modelo) == ModeloDanfe.Paisagem),
                    ErrosMonitorImpressaoDanfe.DoCatalogo<Input>("E0021")
                        , "E0021")
                // P14: a filial da nota é o eixo de toda a resolução (parâmetros, logotipo e
                // cadastros); se ela não estiver cadastrada, falha aqui e não cai no acaso.
                .Adicionar(p => _FilialDaNotaCadastrada(p.NumOrd, dbContext),
                    "A filial da nota não está cadastrada.")
                .Adicionar(
                    p => _LayoutEhGeravel(_Rotear(p, dbContext).Modelo),
                    p => ErrosMonitorImpressaoDanfe.Mensagem(
                        "E0022",
                        ("%mensagem",
                         $"O layout {_Rotear(p, dbContext).Modelo} do DANFE ainda não é suportado ({_MotivoDaRecusa(_Rotear(p, dbContext).Modelo)})."))
                      , "E0022")
                .Executar();
        }

        /// <summary>
        /// Runs only after validation has passed, so the note, its branch and a supported layout
        /// are known to exist. The two update steps share one transaction and are committed before
        /// any routing or rendering, so a later rendering step never runs inside that transaction.
        /// </summary>
        private static ResultadoOperacao<Output> _ContinuarAposValidacoes(
            Input input, EnterpriseDBContext dbContext, ITransactionContext transacao)
        {
            ConsultasDanfe.NotaDoDanfe nota = _ObterNota(input.NumOrd, dbContext);
            // Origem is trimmed and defaults to empty, so _ObterVias compares it exactly against
            // "M". The raw input.Origem is still what gets passed to the PDF generators.
            string origem = (input.Origem ?? string.Empty).Trim();

            transacao.BeginTransaction(dbContext);

            new CorrigirNDupDanfeRepetido()
                .Executar(new CorrigirNDupDanfeRepetido.Input { NumOrd = input.NumOrd }, dbContext, transacao)
                .RBang();

            new AtualizarDataHoraSaidaNotaParaDanfe()
                .Executar(new AtualizarDataHoraSaidaNotaParaDanfe.Input
                {
                    NumOrd = input.NumOrd,
                    Origem = origem,
                    UsuarioOid = input.UsuarioOid,
                    VersaoDoAplicativo = input.VersaoDoAplicativo
                }, dbContext, transacao)
                .RBang();

            transacao.Commit();

            // Routing runs again here rather than reusing the validation result, because _Rotear
            // keeps no cache of its own. Only the layout and the user's printer inside it come
            // from the per-input caches.
            RoteadorDeLayoutDanfe.Decisao decisao = _Rotear(input, dbContext);
            ModeloDanfe modelo = decisao.Modelo;
            int vias = _ObterVias(input, origem, dbContext);
            // The model is passed here, unlike in _Rotear and the validation, so the landscape
            // printer can be chosen at this point.
            string impressora = _ResolverImpressora(input, dbContext, modelo);
            int filialOid = _ObterFilialOid(nota.CodigoFilial, dbContext);

            ResolverLeiauteDanfe.Decisao leiautePorData = _ResolverLeiaute(input, dbContext);

            Output resposta = new Output
            {
                Modelo = modelo,
                TipoSaida = decisao.TipoSaida,
                Vias = vias,
                Impressora = impressora,
                NumNota = nota.NumeroNota,
                CodigoRelatorio = decisao.CodigoRelatorio,
                Leiaute = leiautePorData.Leiaute,
                MensagemDoLeiaute = ResolverLeiauteDanfe.MensagemDeLog(input.NumOrd, leiautePorData)
            };

            // The ZPL path returns early, before the back-side image path and the margin
            // adjustment are read, because the Zebra generator needs neither.
            if (decisao.TipoSaida == TipoSaidaDanfe.Zpl)
            {
                GerarDanfeSimplificadoZebra.Output rawZpl = new GerarDanfeSimplificadoZebra().Executar(
                    new GerarDanfeSimplificadoZebra.Input
                    {
                        NumOrd = input.NumOrd,
                        FilialOid = filialOid,
                        CasasDecimaisQuantidade = input.CasasDecimaisQuantidade
                    }, dbContext).RBang();
                resposta.ConteudoRaw = rawZpl.Bytes;
                return ResultadoOperacao<Output>.Sucesso(resposta);
            }

            // The back-side image path is read only when the model maps to FrenteVerso. Every
            // other model receives null.
            string caminhoImagemVerso = ModeloDanfeUtil.ModeloDoCaminhoAtual(modelo) == ModeloDanfe.FrenteVerso
                ? _LerTexto("CAMINHO_ARQ_INFO_VERSO_DANFE", filialOid, dbContext).Trim()
                : null;

            decimal ajusteMargemInferiorCm = _LerAjusteDeMargemInferior(filialOid, dbContext);

            // Models supported by GerarDanfeNt2026010Pdf take this generator. Any other model
            // falls through to GerarDanfePdf with an identical input.
            if (GerarDanfeNt2026010Pdf.ModeloEhSuportado(modelo))
            {
                GerarDanfeNt2026010Pdf.Output danfeNt2026010Pdf =
                    new GerarDanfeNt2026010Pdf().Executar(new GerarDanfeNt2026010Pdf.Input
                    {
                        NumOrd = input.NumOrd,
                        Modelo = modelo,
                        FilialOid = filialOid,
                        CasasDecimaisQuantidade = input.CasasDecimaisQuantidade,
                        CasasDecimaisValorUnitario = input.CasasDecimaisValorUnitario,
                        Logotipo = input.Logotipo,
                        TipoLogotipo = input.TipoLogotipo,
                        DestacarDescontoPorItem = decisao.DestacarDescontoPorItem,
                        CaminhoImagemVerso = caminhoImagemVerso,
                        Origem = input.Origem,
                        UsuarioOid = input.UsuarioOid,
                        AjusteMargemInferiorCm = ajusteMargemInferiorCm,
                        Renderizador = input.Renderizador
                    }, dbContext).RBang();

                resposta.Pdf = danfeNt2026010Pdf.Pdf;
                // The report code comes from the generator when it returns one; otherwise the
                // routing decision's code is kept.
                resposta.CodigoRelatorio = danfeNt2026010Pdf.CodigoRelatorio ?? decisao.CodigoRelatorio;

                return ResultadoOperacao<Output>.Sucesso(resposta);
            }

            GerarDanfePdf.Output danfePdf = new GerarDanfePdf().Executar(new GerarDanfePdf.Input
            {
                NumOrd = input.NumOrd,
                Modelo = modelo,
                FilialOid = filialOid,
                CasasDecimaisQuantidade = input.CasasDecimaisQuantidade,
                CasasDecimaisValorUnitario = input.CasasDecimaisValorUnitario,
                Logotipo = input.Logotipo,
                TipoLogotipo = input.TipoLogotipo,
                DestacarDescontoPorItem = decisao.DestacarDescontoPorItem,
                CaminhoImagemVerso = caminhoImagemVerso,
                Origem = input.Origem,
                UsuarioOid = input.UsuarioOid,
                AjusteMargemInferiorCm = ajusteMargemInferiorCm,
                Renderizador = input.Renderizador
            }, dbContext).RBang();

            resposta.Pdf = danfePdf.Pdf;

            // Vem do PDF, não da decisão: o relatório de fato usado na geração.
            resposta.CodigoRelatorio = danfePdf.CodigoRelatorio ?? decisao.CodigoRelatorio;

            return ResultadoOperacao<Output>.Sucesso(resposta);
        }

        /// <summary>
        /// Every call re-reads the note, its branch and three branch parameters. The printer is
        /// resolved without a model, so the landscape printer never influences routing. The back
        /// side counts as available only when the trimmed path is non-empty and the file exists on
        /// disk.
        /// </summary>
        private static RoteadorDeLayoutDanfe.Decisao _Rotear(Input input, EnterpriseDBContext dbContext)
        {
            ConsultasDanfe.NotaDoDanfe nota = _ObterNota(input.NumOrd, dbContext);
            int filialOid = _ObterFilialOid(nota.CodigoFilial, dbContext);

            string caminhoImagemVerso =
                _LerTexto("CAMINHO_ARQ_INFO_VERSO_DANFE", filialOid, dbContext).Trim();

            // TIPO_IMPRESSAO_DANFE pode trazer o código seguido da descrição do item
            // ("3 - FRENTE E VERSO - ..."); vale só o número do início.
            int.TryParse(Regex.Match(
                    _LerTexto(Enterprise.Utils.Parametros.NucleoComercial.Filial.TIPO_IMPRESSAO_DANFE, filialOid, dbContext).Trim(), PadraoDoNumeroNoInicio)
                .Value, out int tipoImpressaoDanfe);

            return RoteadorDeLayoutDanfe.Rotear(new RoteadorDeLayoutDanfe.Entrada
            {
                Formato = input.Formato,
                TipoImpressaoDanfe = tipoImpressaoDanfe,
                Impressora = _ResolverImpressora(input, dbContext),
                ArquivoDoVersoExiste = caminhoImagemVerso.Length > 0 && System.IO.File.Exists(caminhoImagemVerso),
                Tpo = nota.Tpo,
                DestacarDescontoPorItem = _LerTexto("DESTACAR_DESCONTO_POR_ITEM_DANFE", filialOid, dbContext)
                    .Trim().ToUpperInvariant() == "S",
                Leiaute = _ResolverLeiaute(input, dbContext).Leiaute
            });
        }

        // A decisão do leiaute é pedida várias vezes por entrada; resolve e registra uma vez só.
        private static ResolverLeiauteDanfe.Decisao _ResolverLeiaute(
            Input input, EnterpriseDBContext dbContext)
        {
            // A hit returns the stored decision without querying or logging again, so the layout
            // message is logged once per Input instance.
            if (_leiautePorEntrada.TryGetValue(input, out ResolverLeiauteDanfe.Decisao jaResolvida))
            {
                return jaResolvida;
            }

            ConsultasDanfe.NotaDoDanfe nota = _ObterNota(input.NumOrd, dbContext);
            ResolverLeiauteDanfe.Decisao resolvida =
                ResolverLeiauteDanfe.Resolver(_ObterFilialOid(nota.CodigoFilial, dbContext), dbContext);

            Log.Info(ResolverLeiauteDanfe.MensagemDeLog(input.NumOrd, resolvida));

            _leiautePorEntrada.AddOrUpdate(input, resolvida);

            return resolvida;
        }

        /// <summary>
        /// Decides whether validation lets a routed model through. SimplificadoZebra is always
        /// accepted and PreImpresso always refused; every other model is accepted only if
        /// GerarDanfePdf supports it.
        /// </summary>
        private static bool _LayoutEhGeravel(ModeloDanfe modelo) => modelo switch
        {
            ModeloDanfe.SimplificadoZebra => true,
            ModeloDanfe.PreImpresso => false,
            _ => GerarDanfePdf.ModeloEhSuportado(modelo)
        };

        /// <summary>
        /// Supplies the reason text for the E0022 message; it is only shown when _LayoutEhGeravel
        /// refused the model.
        /// </summary>
        private static string _MotivoDaRecusa(ModeloDanfe modelo) => modelo switch
        {
            ModeloDanfe.PreImpresso => "TIPO_IMPRESSAO_DANFE = 1: pré-impresso matricial, UC-15 não implementado e uso não confirmado (P25)",
            ModeloDanfe.SimplificadoZebra => "etiqueta Zebra, UC-14 em implementação",
            ModeloDanfe.Paisagem => "UC-12 em implementação",
            ModeloDanfe.FrenteVerso => "UC-13 em implementação",
            _ => "sem relatório"
        };

        private static string _LerTexto(string nomeInterno, int oidItem, EnterpriseDBContext dbContext) =>
            LeitorDeParametrosDanfe.LerTexto(nomeInterno, oidItem, dbContext);

        /// <summary>
        /// Returns zero unless the parameter text contains INFERIOR in any letter case. Otherwise
        /// it takes the first number, with an optional comma or dot fraction. Example: "INFERIOR
        /// 0,5" matches "0,5", which becomes "0.5" and parses to 0.5 under the invariant culture.
        /// No number yields zero.
        /// </summary>
        private static decimal _LerAjusteDeMargemInferior(int filialOid, EnterpriseDBContext dbContext)
        {
            string opcaoAjuste = _LerTexto(Enterprise.Utils.Parametros.NucleoComercial.Filial.AJUSTE_COMPRIMENTO_CM_MARGEM_DANFE, filialOid, dbContext);

            if (opcaoAjuste.IndexOf("INFERIOR", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return decimal.Zero;
            }

            Match valor = Regex.Match(opcaoAjuste, @"\d+(?:[.,]\d+)?");

            return valor.Success &&
                   decimal.TryParse(valor.Value.Replace(',', '.'), System.Globalization.NumberStyles.Number,
                       System.Globalization.CultureInfo.InvariantCulture, out decimal ajuste)
                ? ajuste
                : decimal.Zero;
        }

        /// <summary>
        /// _ObterFilialOid yields 0 when no branch has the note's code, because FirstOrDefault on
        /// an int returns 0. That is why a positive Oid is what counts as registered.
        /// </summary>
        private static bool _FilialDaNotaCadastrada(int numOrd, EnterpriseDBContext dbContext)
        {
            ConsultasDanfe.NotaDoDanfe nota = _ObterNota(numOrd, dbContext);

            return nota != null && _ObterFilialOid(nota.CodigoFilial, dbContext) > 0;
        }

        /// <summary>
        /// Only origin "M" can change the default of one copy; any other origin always prints 1.
        /// With "M", a positive NumeroDeVias replaces the default. Contingency emission type 4 then
        /// raises the count to at least 2. Example: 0 requested with type 4 gives 2, while 3
        /// requested stays 3.
        /// </summary>
        private static int _ObterVias(Input input, string origem, EnterpriseDBContext dbContext)
        {
            const int TIPO_EMISSAO_CONTINGENCIA = 4;

            int vias = 1;

            if (origem == "M")
            {
                if (input.NumeroDeVias > 0)
                {
                    vias = input.NumeroDeVias;
                }

                decimal? tipoEmissao = dbContext.DadosNotaNfe
                    .AsNoTracking()
                    .Where(d => d.NumeroDeOrdem == input.NumOrd)
                    .Select(d => d.TipoEmissao)
                    .FirstOrDefault();

                // When no DadosNotaNfe row exists, tipoEmissao is null and this comparison is
                // false, so the count is left as it was.
                if (tipoEmissao == TIPO_EMISSAO_CONTINGENCIA && vias < 2)
                {
                    vias = 2;
                }
            }

            return vias;
        }

        private static bool _NotaExiste(Input input, EnterpriseDBContext dbContext) =>
            _ObterNota(input.NumOrd, dbContext) != null;

        // Ordem: a impressora de destino do pedido, a do usuário, a de paisagem (só no
        // modelo paisagem) e, por fim, a padrão.
        private static string _ResolverImpressora(
            Input input, EnterpriseDBContext dbContext, ModeloDanfe? modelo = null)
        {
            // Each candidate is trimmed, and a blank one falls through to the next. The final
            // default can still be an empty string, which validation treats as no printer.
            string destino = (input.ImpressoraDestino ?? string.Empty).Trim();

            if (!string.IsNullOrEmpty(destino))
            {
                return destino;
            }

            string doUsuario = _ObterImpressoraDoUsuario(input, dbContext);

            if (!string.IsNullOrEmpty(doUsuario))
            {
                return doUsuario;
            }

            string paisagem = (input.ImpressoraPadraoPaisagem ?? string.Empty).Trim();

            // The landscape step is skipped whenever no model is given, which is how validation
            // and _Rotear call this method.
            if (modelo.HasValue &&
                ModeloDanfeUtil.ModeloDoCaminhoAtual(modelo.Value) == ModeloDanfe.Paisagem &&
                paisagem.Length > 0)
            {
                return paisagem;
            }

            return (input.ImpressoraPadrao ?? string.Empty).Trim();
        }

        // Por entrada, resolve uma vez só.
        private static readonly ConditionalWeakTable<Input, string> _impressoraDoUsuarioPorEntrada =
            new ConditionalWeakTable<Input, string>();

        private static string _ObterImpressoraDoUsuario(Input input, EnterpriseDBContext dbContext)
        {
            if (_impressoraDoUsuarioPorEntrada.TryGetValue(input, out string impressora))
            {
                return impressora;
            }

            ConsultasDanfe.NotaDoDanfe nota = _ObterNota(input.NumOrd, dbContext);

            // A missing note resolves to an empty string rather than throwing, so the printer rule
            // in validation can run before the note is known to exist.
            impressora = nota == null
                ? string.Empty
                : ResolvedorDeImpressoraDoDanfe.Resolver(new ResolvedorDeImpressoraDoDanfe.Entrada
                {
                    NumOrd = input.NumOrd,
                    Formato = input.Formato,
                    Origem = input.Origem,
                    FilialOid = _ObterFilialOid(nota.CodigoFilial, dbContext),
                    UsuarioDoMonitorOid = input.UsuarioOid
                }, dbContext);

            _impressoraDoUsuarioPorEntrada.AddOrUpdate(input, impressora);

            return impressora;
        }

        private static ConsultasDanfe.NotaDoDanfe _ObterNota(int numOrd, EnterpriseDBContext dbContext) =>
            ConsultasDanfe.ObterNota(dbContext, numOrd);

        /// <summary>
        /// Read without change tracking. It returns 0 when no branch has this code, and that 0 is
        /// the not-registered signal used by _FilialDaNotaCadastrada.
        /// </summary>
        private static int _ObterFilialOid(string codigoFilial, EnterpriseDBContext dbContext) =>
            dbContext.Filiais.AsNoTracking()
                .Where(f => f.CodigoFilial == codigoFilial)
                .Select(f => f.Oid)
                .FirstOrDefault();

        /// <summary>
        /// Used as a cache key by reference identity. Callers should pass the same instance through
        /// one execution, since a copy would trigger a fresh layout resolution and log entry.
        /// </summary>
        public record Input
        {
            public int NumOrd { get; set; }
            public string Formato { get; set; }
            public string Origem { get; set; }
            public string ImpressoraDestino { get; set; }
            public string ImpressoraPadrao { get; set; }

            /// <summary>
            /// P26: impressora própria do layout paisagem.
            /// </summary>
            public string ImpressoraPadraoPaisagem { get; set; }
            /// <summary>
            /// Read only when the origin is "M", and only values above zero override the default.
            /// </summary>
            public int NumeroDeVias { get; set; }
            public IRenderizadorDeRelatorio Renderizador { get; set; }
            public int CasasDecimaisQuantidade { get; set; }
            public byte[] Logotipo { get; set; }
            public int UsuarioOid { get; set; }
            public string VersaoDoAplicativo { get; set; }
            public int CasasDecimaisValorUnitario { get; set; }
            public int TipoLogotipo { get; set; }
        }

        public record Output
        {
            /// <summary>
            /// The routed model; the PDF generators receive this same value.
            /// </summary>
            public ModeloDanfe Modelo { get; set; }
            /// <summary>
            /// Copy count from _ObterVias: 1 unless the origin is "M", and at least 2 for
            /// contingency emission in that case.
            /// </summary>
            public int Vias { get; set; }
            /// <summary>
            /// May be empty when no candidate printer was filled in, although validation rejects
            /// that case unless the landscape fallback applies.
            /// </summary>
            public string Impressora { get; set; }
            public TipoSaidaDanfe TipoSaida { get; set; }

            /// <summary>Presente quando <see cref="TipoSaida"/> é <see cref="TipoSaidaDanfe.Pdf"/>.</summary>
            public byte[] Pdf { get; set; }

            /// <summary>Presente quando <see cref="TipoSaida"/> é <see cref="TipoSaidaDanfe.Zpl"/>.</summary>
            public byte[] ConteudoRaw { get; set; }

            /// <summary>O relatório que de fato foi usado na geração.</summary>
            public string CodigoRelatorio { get; set; }

            // P14: o NOTA_FISCAL da impressão, para o NotaFiscalApp não ler a nota outra vez.
            public string NumNota { get; set; }

            /// <summary>
            /// The layout from the cached per-input decision, so it matches what routing used.
            /// </summary>
            public LeiauteDanfe Leiaute { get; set; }

            /// <summary>
            /// The same text that was logged when the layout was first resolved for this input.
            /// </summary>
            public string MensagemDoLeiaute { get; set; }
        }
    }
}
