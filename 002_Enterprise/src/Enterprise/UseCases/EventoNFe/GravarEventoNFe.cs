/*
 * Validates a request to record an electronic invoice event, then, in one database transaction,
 * creates or updates the event row and adds, updates or removes its detail rows. Executar runs
 * _ExecutarValidacoes first and opens the transaction only when they pass.
 * _ContinuarAposValidacoes does all writes with a single SaveChanges, and Executar commits
 * afterwards. Any exception rolls back and becomes a failed result. The first detail item carries
 * the event-level fields, and the output maps caller-supplied temporary identifiers to the
 * database ids assigned on save.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.EventoNFe;

public class GravarEventoNFe : IGravarEventoNFe
{
    /// <summary>
    /// A validation failure returns before any transaction starts. Otherwise the result is built
    /// before Commit, so an exception during the writes or the commit skips it and reaches the
    /// catch.
    /// </summary>
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext,
        IObterDataHoraBD obterDataHoraBD)
    {
        try
        {
            if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema);
            }

            transactionContext.BeginTransaction(dbContext);
            ResultadoOperacao<Output> result = ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, obterDataHoraBD));
            transactionContext.Commit();

            return result;
        }
        catch (Exception ex)
        {
            // Rollback undoes whatever this call wrote, and the exception is turned into a failed
            // result instead of being rethrown.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    /// <summary>
    /// Chains the rules in order through PipelineValidacoes and wraps the pipeline's message into
    /// an E000A error, passing it under the %mensagem key. erroSistema is null on success.
    /// </summary>
    private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
    {
        var resultadoValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(i => i != null, "Dados de entrada inválidos.")
            .Adicionar(i => Enum.IsDefined(typeof(TipoEventoNotaFiscalEletronica), i.EventoOid),
                i => {
                    return $"Campo \"{nameof(i.EventoOid)}\" com valor inválido.";
                })
            .Adicionar(i => i.UsuarioOid > 7 || i.UsuarioOid == 1,
                i => {
                    return $"ID [{i.UsuarioOid}] do usuário é inválido.";
                })
            .Adicionar(i => i.Detalhes != null, "Detalhes não informados.")
            .Adicionar(i => i.Detalhes.All(a => a.NumeroOrdem > 0), "Número de ordem deve ser maior que zero.")
            .Adicionar(i => {
                return (input.EventoOid != TipoEventoNotaFiscalEletronica.AtualizacaoDataPrevisaoEntrega) ||
                       (input.Detalhes.All(d => d.DataPrevisaoEntregaNova.HasValue));
            }, "A nova data de previsão de entrega deve ser informada.")
            .Executar();

        if (!resultadoValidacao.DadosValidos)
        {
            erroSistema = new ErroSistema {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> {
                    ["%mensagem"] = resultadoValidacao.Mensagem
                })
            };
            return false;
        }

        erroSistema = null;
        return true;
    }

    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
    {
        // The database clock, not the local one, stamps both DataHoraEvento and AtualizadoEm.
        DateTime dataHoraAtualBD = obterDataHoraBD.Executar(dbContext);

        // The first detail carries the event id. A positive id loads the existing row, where First
        // throws if none matches and the catch in Executar rolls back. A null, zero or negative id
        // builds a new event.
        EventoNotaFiscalEletronica evento =
            input.Detalhes[0].EventoId is > 0
                ? dbContext.EventosNotaFiscalEletronica.First(p => p.Id == input.Detalhes[0].EventoId.Value)
                : new EventoNotaFiscalEletronica();

        // A new entity still has Id 0 before SaveChanges, so only it is added. A loaded one is
        // already tracked.
        if (evento.Id == 0)
            dbContext.EventosNotaFiscalEletronica.Add(evento);

        evento.NumeroOrdem = input.Detalhes[0].NumeroOrdem;
        evento.EventoOid = input.EventoOid;
        evento.DataHoraEvento = dataHoraAtualBD;
        // Totals restart at zero and are rebuilt from the selected details in this input, so
        // stored details that are not sent are not counted. Date-update events keep both totals at
        // zero.
        evento.ValorTotalCBS = 0;
        evento.ValorTotalIBS = 0;
        evento.UsuarioOid = input.UsuarioOid;
        evento.AtualizadoEm = dataHoraAtualBD;

        // temporarios maps caller identifiers to newly added details so their generated ids can be
        // returned, and a repeated identifier keeps the last detail. idsDetalhesExcluidos collects
        // the identifiers of removed details.
        Dictionary<string, EventoNotaFiscalEletronicaDetalhe> temporarios =
            new Dictionary<string, EventoNotaFiscalEletronicaDetalhe>();
        List<string> idsDetalhesExcluidos = new List<string>();

        if (input.EventoOid == TipoEventoNotaFiscalEletronica.AtualizacaoDataPrevisaoEntrega)
        {
            evento.TipoAutor = TipoAutorEvento.EmpresaEmitente;
            evento.DataPrevisaoEntrega = input.Detalhes[0].DataPrevisaoEntregaNova;
        }
        else
        {
            // The author type is chosen per event kind. Any other defined kind leaves TipoAutor as
            // it was, which for a new event is the type's default value.
            if (input.EventoOid == TipoEventoNotaFiscalEletronica.ItemConsumoPessoal)
            {
                var dadosNotaFiscal = _ObterDadosNotaFiscal(evento.NumeroOrdem, dbContext);
                // Looks up the complement row by the event's order number. Empty or whitespace
                // import declaration text means the receiving company is the author; otherwise the
                // issuing company is.
                evento.TipoAutor = string.IsNullOrWhiteSpace(dadosNotaFiscal.DeclaracaoImportacao) ? TipoAutorEvento.EmpresaDestinataria : TipoAutorEvento.EmpresaEmitente;
            }
            else if (input.EventoOid == TipoEventoNotaFiscalEletronica.ItemImobilizado)
            {
                evento.TipoAutor = TipoAutorEvento.EmpresaDestinataria;
            }
            else if (input.EventoOid == TipoEventoNotaFiscalEletronica.PerecimentoTransporteContratadoFornecedor)
            {
                evento.TipoAutor = TipoAutorEvento.EmpresaEmitente;
            }
            else if (input.EventoOid == TipoEventoNotaFiscalEletronica.PerecimentoTransporteContratadoAdquirente)
            {
                evento.TipoAutor = TipoAutorEvento.EmpresaDestinataria;
            }
            else if (input.EventoOid == TipoEventoNotaFiscalEletronica.FornecimentoNaoRealizadoComPagamentoAntecipado)
            {
                evento.TipoAutor = TipoAutorEvento.EmpresaEmitente;
            }

            foreach (var item in input.Detalhes)
            {
                // A positive DetalheId loads the row, which is null and then skipped if absent. No
                // id and selected creates and adds a new detail. No id and not selected is
                // skipped.
                EventoNotaFiscalEletronicaDetalhe detalhe =
                    item.DetalheId is > 0
                        ? dbContext.DetalhesEventoNotaFiscalEletronica.FirstOrDefault(p => p.Id == item.DetalheId.Value)
                        : null;

                if (item.DetalheId is not > 0 && item.Selecionado)
                {
                    detalhe = new EventoNotaFiscalEletronicaDetalhe();
                    dbContext.DetalhesEventoNotaFiscalEletronica.Add(detalhe);
                    if (!string.IsNullOrWhiteSpace(item.IdentificadorTemporario))
                    {
                        temporarios[item.IdentificadorTemporario] = detalhe;
                    }
                }

                if (detalhe == null) continue;

                // An existing detail that is deselected is deleted, and its temporary identifier,
                // if any, is reported back with id 0.
                if (!item.Selecionado)
                {
                    dbContext.DetalhesEventoNotaFiscalEletronica.Remove(detalhe);

                    if (!string.IsNullOrWhiteSpace(item.IdentificadorTemporario))
                    {
                        idsDetalhesExcluidos.Add(item.IdentificadorTemporario);
                    }
                }
                else
                {
                    // Setting the navigation links the detail to the event, so a new event's key
                    // is filled in on save.
                    detalhe.Evento = evento;
                    detalhe.NumeroOrdem = item.NumeroOrdem;
                    detalhe.Item = item.Item;
                    detalhe.Quantidade = item.Quantidade;
                    detalhe.Unidade = item.Unidade.TrimEnd();
                    detalhe.ValorCBS = item.ValorCBS;
                    detalhe.ValorIBS = item.ValorIBS;

                    if (input.EventoOid == TipoEventoNotaFiscalEletronica.ItemConsumoPessoal)
                    {
                        detalhe.ChaveAcessoNotaReferenciada = item.ChaveAcessoNotaReferenciada;
                        detalhe.ItemNotaReferenciada = item.ItemNotaReferenciada;
                    }

                    // For example, selected details with ValorCBS 1.50 and 2.00 give ValorTotalCBS
                    // 3.50.
                    evento.ValorTotalCBS += detalhe.ValorCBS;
                    evento.ValorTotalIBS += detalhe.ValorIBS;
                }
            }
        }

        // A single SaveChanges writes the event and every detail change and fills in generated
        // ids, which the output below reads.
        dbContext.SaveChanges();

        // For example, new detail t1 saved as id 42 and removed detail t2 give (t1, 42) followed
        // by (t2, 0).
        return new Output {
            EventoId = evento.Id,
            DetalhesId = temporarios.Select(p => new OutputItem {
                IdentificadorTemporario = p.Key,
                DetalheId = p.Value.Id
            })
            .Concat(idsDetalhesExcluidos.Select(p => new OutputItem {
                IdentificadorTemporario = p,
                DetalheId = 0
            })).ToList(),
        };
    }

    /// <summary>
    /// Returns the import declaration of the first complement row with that order number, or null
    /// when none matches.
    /// </summary>
    private static DadosNotaFiscal _ObterDadosNotaFiscal(int numeroOrdem, EnterpriseDBContext dbContext)
    {
        return dbContext.ComplementosNotaFiscalEntrada
            .Where(p => p.NumeroOrdem == numeroOrdem)
            .Select(p => new DadosNotaFiscal {
                DeclaracaoImportacao = p.DeclaracaoImportacao
            })
            .FirstOrDefault();
    }

    #region Records

    /// <summary>
    /// The request holds the event kind, the acting user and the detail lines, the first of which
    /// also carries the event-level fields.
    /// </summary>
    public record Input
    {
        public TipoEventoNotaFiscalEletronica EventoOid { get; set; }
        public int UsuarioOid { get; set; }
        public List<InputItem> Detalhes { get; set; }
    }

    /// <summary>
    /// EventoId and DetalheId are null or non-positive for records not yet saved.
    /// IdentificadorTemporario lets the caller match new or removed lines in the output.
    /// Selecionado decides whether a line is kept or deleted.
    /// </summary>
    public record InputItem
    {
        public int? EventoId { get; set; }
        public int? DetalheId { get; set; }
        public string IdentificadorTemporario { get; set; }
        public bool Selecionado { get; set; }
        public int NumeroOrdem { get; set; }
        public DateTime? DataPrevisaoEntregaNova { get; set; }
        public string Item { get; set; }
        public decimal Quantidade { get; set; }
        public string Unidade { get; set; }
        public decimal ValorCBS { get; set; }
        public decimal ValorIBS { get; set; }
        public string ChaveAcessoNotaReferenciada { get; set; }
        public string ItemNotaReferenciada { get; set; }
    }

    /// <summary>
    /// DetalhesId lists newly saved details with their ids and removed details with id 0.
    /// </summary>
    public record Output
    {
        public int EventoId { get; set; }
        public List<OutputItem> DetalhesId { get; set; }
    }

    public record OutputItem
    {
        public string IdentificadorTemporario { get; set; }
        public int DetalheId { get; set; }
    }

    /// <summary>
    /// A projection holding only the import declaration text, read for the personal-consumption
    /// author rule.
    /// </summary>
    private record DadosNotaFiscal
    {
        public string DeclaracaoImportacao { get; set; }
    }

    #endregion
}
