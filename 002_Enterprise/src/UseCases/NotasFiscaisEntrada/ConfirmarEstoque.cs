/*
 * Confirms the stock entry of an incoming note, identified by NumeroOrdem, for a user. Executar
 * first runs a chain of validation rules. Only when every rule passes does it open a transaction,
 * run the remaining work through _ContinuarAposValidacoes, and commit; any exception rolls the
 * transaction back. The private members are the pieces of that work: adding converted item
 * quantities to branch stock, restoring payables and confirming their financial facts, stamping
 * the arrival date on related records, refreshing last-purchase figures, appending a status log
 * row and writing an operation log. Lookups of the note, its pending items, its latest status log
 * and branch OIDs go through delegates built with MemoizeOneArgument, keyed by a tuple that
 * includes the DbContext.
 */
using Microsoft.EntityFrameworkCore;
using Enterprise.Validacoes;
using Enterprise.Exceptions;
using Enterprise.UseCases.Usuario;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.TPO;
using Enterprise.Utils;
using static Enterprise.Utils.Constantes;
using LogOperacao = Enterprise.Models.LogOperacao; // a entidade, não Constantes.LogOperacao
using Enterprise.UseCases.Parametro;

namespace Enterprise.UseCases.NotasFiscaisEntrada
{
    public partial class ConfirmarEstoque
    {
        /// <summary>
        /// Returns a failure result for invalid input without opening a transaction. Otherwise it
        /// returns Sucesso wrapping the output of the remaining steps, or the result that
        /// ObterResultadoOperacaoParaExcecao builds when any step throws.
        /// </summary>
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                if (!_ExecutarValidacoes(input, dbContext, out ErroSistema erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                // The transaction starts only after validation, so the validation queries run
                // outside it.
                transactionContext.BeginTransaction(dbContext);

                // The success result is built before Commit. If Commit throws, the catch below
                // still replaces this result with an error result.
                var resultadoOperacao = ResultadoOperacao<Output>.Sucesso
                (
                    _ContinuarAposValidacoes(input, dbContext)
                );

                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception excecao)
            {
                // Undoes every change made through the context since BeginTransaction, so a
                // failure part-way through leaves no partial stock or payable updates.
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
            }
        }

        /// <summary>
        /// Runs the rules in the order listed and reports the pipeline's message wrapped in error
        /// code E000A. The out parameter is only meaningful when the method returns false.
        /// </summary>
        private bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema erroSistema)
        {
            // The note rule dereferences the result of _ObterNotaFiscalEntrada directly; the rule
            // before it is the one that covers a missing note. CompareTo("0") > 0 accepts values
            // such as "1", "2" or "3" and rejects "0" or an empty string. The pending-item rule
            // fails when every item is already updated, and also when the note has no items at
            // all.
            var validacoes = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => _ObterDadosUsuario((input.UsuarioOid, dbContext)) != null, p => $"Usuário de OID [{input.UsuarioOid}] não encontrado.")
                .Adicionar(p => _ObterNotaFiscalEntrada((input.NumeroOrdem, dbContext)) != null, "Nota não localizada na tabela NFENTRACAD.")
                .Adicionar(p => _ObterNotaFiscalEntrada((input.NumeroOrdem, dbContext)).IntegracaoEstoque.CompareTo("0") > 0, "Nota não tem integração com estoque.")
                .Adicionar(p => _VerificarItemPendenteConfirmacao(input.NumeroOrdem, dbContext), "Nota já confirmada.")
                .Adicionar(p => dbContext.AtendePedidosCompra.FirstOrDefault(q => q.NumeroNota == input.NumeroOrdem) == null, "Nota com pedido de compra não pode ser confirmada por este endpoint.")
                .Adicionar(p => _VerificarNotaAguardandoConfirmacao(input.NumeroOrdem, dbContext), "Nota não está com a situação aguardando confirmação.")
            .Executar();

            if (!validacoes.DadosValidos)
            {
                // The pipeline's message is substituted for the %mensagem placeholder of the E000A
                // template.
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                    {
                        ["%mensagem"] = validacoes.Mensagem
                    })
                };

                return false;
            }

            erroSistema = default;
            return true;
        }

        /// <summary>
        /// Loads the user through ObterDadosUsuario, and RBang unwraps its result. Validation only
        /// uses this to check that the user exists.
        /// </summary>
        private readonly Func<(int UsuarioOid, EnterpriseDBContext DbContext), ObterDadosUsuarioOutput> _ObterDadosUsuario = new Utils.MemoizeOneArgument<(int, EnterpriseDBContext), ObterDadosUsuarioOutput>(input =>
        {
            var (UsuarioOid, DbContext) = input;

            var resultado = new ObterDadosUsuario().Executar(UsuarioOid, DbContext).RBang();

            return resultado;
        })
        .Memoize();

        /// <summary>
        /// Loads the note together with ComplementoNotaFiscalEntrada. The complement is read later
        /// for FlagCriacao and SaidaCrossDocking. This is a tracked query, so changes made to the
        /// returned entity, such as DataChegada, are saved with the context.
        /// </summary>
        private readonly Func<(int NumeroOrdem, EnterpriseDBContext DbContext), NotaFiscalEntrada> _ObterNotaFiscalEntrada = new Utils.MemoizeOneArgument<(int, EnterpriseDBContext), NotaFiscalEntrada>(input =>
        {
            var (numeroOrdem, dbContext) = input;

            return dbContext
                .NotasFiscaisEntradas
                .Include(p => p.ComplementoNotaFiscalEntrada)
                .FirstOrDefault(q => q.NumeroOrdem == numeroOrdem);
        })
        .Memoize();

        /// <summary>
        /// Returns only the items whose stock is not yet updated (EstoqueAtualizado null or false).
        /// Stock, arrival-date and accumulator updates therefore touch only those items.
        /// </summary>
        private readonly Func<(int NumeroOrdem, EnterpriseDBContext DbContext), List<ItemNotaFiscalEntrada>> _ObterItensNotaFiscalEntrada = new Utils.MemoizeOneArgument<(int, EnterpriseDBContext), List<ItemNotaFiscalEntrada>>(input =>
        {
            var (numeroOrdem, dbContext) = input;

            return dbContext
                .ItensNotasFiscaisEntradas
                .Where(p => p.NumeroOrdem == numeroOrdem)
                .Where(p => p.EstoqueAtualizado == null || !p.EstoqueAtualizado.Value)
                .ToList();
        })
        .Memoize();

        /// <summary>
        /// Picks the status log row with the highest NumeroOperacao for the note. It is read with
        /// AsNoTracking because it serves only as a template for a new row and is never modified.
        /// </summary>
        private readonly Func<(int NumeroOrdem, EnterpriseDBContext DbContext), LogOperacaoEntradaSaida> _ObterUltimoLogOperacaoEntradaSaida = new Utils.MemoizeOneArgument<(int, EnterpriseDBContext), LogOperacaoEntradaSaida>(input =>
        {
            var (numeroOrdem, dbContext) = input;

            return dbContext
                .LogsOperacaoEntradaSaida
                .AsNoTracking()
                .Where(p => p.NumeroOrdem == numeroOrdem)
                .OrderByDescending(p => p.NumeroOperacao)
                .FirstOrDefault();
        })
        .Memoize();

        /// <summary>
        /// Returns 0 when no branch has the given code, because FirstOrDefault on an int projection
        /// yields the default value.
        /// </summary>
        private readonly Func<(string CodigoFilial, EnterpriseDBContext DbContext), int> _ObterFilialOid = new Utils.MemoizeOneArgument<(string, EnterpriseDBContext), int>(input =>
        {
            var (codigoFilial, dbContext) = input;

            return dbContext
                .Filiais
                .Where(p => p.CodigoFilial == codigoFilial)
                .Select(p => p.Oid)
                .FirstOrDefault();
        })
        .Memoize();

        /// <summary>
        /// The TPO flags are evaluated once for the whole note. When either flag is not "S", no
        /// stock row is created or changed, but every pending item is still marked as updated.
        /// </summary>
        private void _AtualizarItens(int numeroOrdem, EnterpriseDBContext dbContext)
        {
            var notaFiscalEntrada = _ObterNotaFiscalEntrada((numeroOrdem, dbContext));
            var itensNotaFiscalEntrada = _ObterItensNotaFiscalEntrada((numeroOrdem, dbContext));

            var tpoControlaEAtualizaEstoque = _VerificarTpoIntegraComControleDeEstoque(notaFiscalEntrada.TPO, dbContext)
                && _VerificarTpoAtualizaEstoque(notaFiscalEntrada.TPO, dbContext);

            foreach (var item in itensNotaFiscalEntrada)
            {
                // Looks up the stock row for the item's product and branch. When the TPO flags
                // allow stock updates and no row exists, a new one is created with only the key
                // fields and the check digit.
                var itemFilialEstoque = dbContext
                    .ItensFiliaisEstoque
                    .Where(p => p.CodigoProduto == item.CodigoProduto)
                    .Where(p => p.CodigoFilial == item.CodigoFilial)
                    .FirstOrDefault();

                if (tpoControlaEAtualizaEstoque)
                {
                    if (itemFilialEstoque == null)
                    {
                        itemFilialEstoque = new ItemFilialEstoque
                        {
                            CodigoProduto = item.CodigoProduto,
                            CodigoFilial = item.CodigoFilial,
                            DigitoVerificador = item.DigitoVerificador,
                        };

                        dbContext.ItensFiliaisEstoque.Add(itemFilialEstoque);
                    }

                    // Stock is always moved in the converted unit. The integration code decides
                    // the target: "1" adds to Quantidade, "2" adds to QuantidadeEstoqueAntigo, and
                    // "3" adds to both.
                    var quantidadeConvertida = _ConverterQuantidade(item, dbContext);

                    if (notaFiscalEntrada.IntegracaoEstoque == "1" || notaFiscalEntrada.IntegracaoEstoque == "3")
                    {
                        itemFilialEstoque.Quantidade = itemFilialEstoque.Quantidade + quantidadeConvertida;
                    }

                    if (notaFiscalEntrada.IntegracaoEstoque == "2" || notaFiscalEntrada.IntegracaoEstoque == "3")
                    {
                        itemFilialEstoque.QuantidadeEstoqueAntigo = itemFilialEstoque.QuantidadeEstoqueAntigo + quantidadeConvertida;
                    }

                    // Goods counted as in transit are removed from the transit quantity as they
                    // enter stock. For example, with 24 converted units and a transit quantity of
                    // 30, the transit quantity becomes 6.
                    if (_VerificarNotaFiscalEmTransito(notaFiscalEntrada, dbContext))
                    {
                        itemFilialEstoque.QuantidadeTransito = itemFilialEstoque.QuantidadeTransito - quantidadeConvertida;
                    }
                }

                // Setting this flag is what _VerificarItemPendenteConfirmacao checks, so a note
                // whose items are all marked can no longer pass validation.
                item.EstoqueAtualizado = true;
            }
        }

        /// <summary>
        /// The item's own FatorConversao takes precedence when it is above zero. A null factor
        /// compares as not greater than zero, so it falls through to the product lookup.
        /// </summary>
        private static decimal _ConverterQuantidade(ItemNotaFiscalEntrada itemNotaFiscalEntrada, EnterpriseDBContext dbContext)
        {
            var fatorConversao = 1m;

            if (itemNotaFiscalEntrada.FatorConversao > 0m)
            {
                fatorConversao = itemNotaFiscalEntrada.FatorConversao!.Value;
            }
            else
            {
                // First() throws when the product does not exist, and the exception surfaces
                // through Executar's catch. The item unit is matched against Unidade4, then
                // Unidade3, then Unidade2, and the first match wins.
                var (Unidade4, FatorConversao4, Unidade3, FatorConversao3, Unidade2, FatorConversao2) = dbContext
                    .Produtos
                    .Where(p => p.Codigo == itemNotaFiscalEntrada.CodigoProduto)
                    .Select(p => new ValueTuple<string, decimal, string, decimal, string, decimal>(p.Complemento.Unidade4, p.Complemento.FatorConversao4, p.Unidade3, p.FatorConversao3, p.Unidade2, p.FatorConversao))
                    .First();

                // For example, if the item unit is "cx", Unidade3 is "CX" and FatorConversao3 is
                // 12, a quantity of 2 converts to 24. If no unit matches, the factor stays 1.
                if (string.Compare(itemNotaFiscalEntrada.Unidade, Unidade4, ignoreCase: true) == 0)
                {
                    fatorConversao = FatorConversao4;
                }
                else if (string.Compare(itemNotaFiscalEntrada.Unidade, Unidade3, ignoreCase: true) == 0)
                {
                    fatorConversao = FatorConversao3;
                }
                else if (string.Compare(itemNotaFiscalEntrada.Unidade, Unidade2, ignoreCase: true) == 0)
                {
                    fatorConversao = FatorConversao2;
                }
            }

            return itemNotaFiscalEntrada.Quantidade * fatorConversao;
        }

        /// <summary>
        /// Returns 0 when no complement row matches NumeroOrdem and Item, or when its ValorICMS is
        /// null.
        /// </summary>
        private static decimal _ObterValorIcms(ItemNotaFiscalEntrada itemNotaFiscalEntrada, EnterpriseDBContext dbContext)
        {
            return dbContext
                .ItensNotaFiscalEntradaComplemento
                .AsNoTracking()
                .Where(p => p.NumeroOrdem == itemNotaFiscalEntrada.NumeroOrdem)
                .Where(p => p.Item == itemNotaFiscalEntrada.Item)
                .Select(p => p.ValorICMS)
                .FirstOrDefault() ?? 0m;
        }

        /// <summary>
        /// Finds every payable that belongs to the note's DocumentoDeOrigemOid.
        /// </summary>
        private void _AtualizarContasAPagar(int numeroOrdem, EnterpriseDBContext dbContext)
        {
            var notaFiscalEntrada = _ObterNotaFiscalEntrada((numeroOrdem, dbContext));

            var contasAPagar = dbContext
                .ContasAPagar
                .Where(p => p.DocumentoDeOrigemAPagarOid == notaFiscalEntrada.DocumentoDeOrigemOid)
                .ToList();

            foreach (var contaAPagar in contasAPagar)
            {
                // Takes the absolute value of the stored situation, so a negative code such as -2
                // becomes 2 and a positive code is left unchanged. A null SituacaoPrevisao throws
                // at .Value.
                contaAPagar.SituacaoPrevisao = (SituacaoPrevisao)Math.Abs((int)contaAPagar.SituacaoPrevisao!.Value);

                _AtualizarFatosFinanceiros(contaAPagar.Oid, dbContext);
            }
        }

        /// <summary>
        /// Joins facts to acts and acts to actions to reach the facts linked to the payable. Only
        /// facts still in AguardandoConfirmacao are moved to Confirmado.
        /// </summary>
        private static void _AtualizarFatosFinanceiros(int contaOid, EnterpriseDBContext dbContext)
        {
            var fatosFinanceiros = from a in dbContext.FatosFinanceiros
                                   join b in dbContext.AtosFinanceiros
                                   on a.AtoFinanceiroOid equals b.Oid
                                   join c in dbContext.AcoesFinanceiras
                                   on b.Oid equals c.AtoFinanceiroOid
                                   where c.ContaOid == contaOid
                                   where a.Situacao == SituacaoFatoFinanceiro.AguardandoConfirmacao
                                   select a;

            foreach (var fatoFinanceiro in fatosFinanceiros.ToList())
            {
                fatoFinanceiro.Situacao = SituacaoFatoFinanceiro.Confirmado;
            }
        }

        /// <summary>
        /// Every date is truncated to midnight with .Date. The date goes on the note and its
        /// pending items, and also on movements, the source document and the payables linked
        /// through DocumentoDeOrigemOid.
        /// </summary>
        private void _AtualizarDataChegada(int numeroOrdem, DateTime dataHora, EnterpriseDBContext dbContext)
        {
            var notaFiscalEntrada = _ObterNotaFiscalEntrada((numeroOrdem, dbContext));

            var itensNotaFiscalEntrada = _ObterItensNotaFiscalEntrada((numeroOrdem, dbContext));

            notaFiscalEntrada.DataChegada = dataHora.Date;

            foreach (var item in itensNotaFiscalEntrada)
            {
                item.DataChegada = dataHora.Date;
            }

            dbContext
                .Movimentos
                .Where(p => p.TwNumOrdNfe == numeroOrdem)
                .ToList()
                .ForEach(p => p.Data = dataHora.Date);

            dbContext
                .DocumentosDeOrigem
                .Where(p => p.Oid == notaFiscalEntrada.DocumentoDeOrigemOid)
                .ToList()
                .ForEach(p => p.Chegada = dataHora.Date);

            dbContext
                .ContasAPagar
                .Where(p => p.DocumentoDeOrigemAPagarOid == notaFiscalEntrada.DocumentoDeOrigemOid)
                .ToList()
                .ForEach(p => p.Chegada = dataHora.Date);
        }

        /// <summary>
        /// Runs only when the complement's FlagCriacao is non-zero and both the stock-control and
        /// accumulator TPO flags are "S".
        /// </summary>
        private void _AtualizarAcumuladoreEstoqueParaCompras(int numeroOrdem, EnterpriseDBContext dbContext)
        {
            var notaFiscalEntrada = _ObterNotaFiscalEntrada((numeroOrdem, dbContext));

            if (notaFiscalEntrada.ComplementoNotaFiscalEntrada.FlagCriacao != 0 &&
                _VerificarTpoIntegraComControleDeEstoque(notaFiscalEntrada.TPO, dbContext) &&
                _VerificarTpoAtualizaAcumuladoreEstoque(notaFiscalEntrada.TPO, dbContext))
            {
                var itensNotaFiscalEntrada = _ObterItensNotaFiscalEntrada((numeroOrdem, dbContext));

                foreach (var item in itensNotaFiscalEntrada)
                {

                    // DataChegada is read from each item, so these dates carry the arrival date
                    // only if _AtualizarDataChegada has already run on the same item instances.
                    var quantidadeConvertida = _ConverterQuantidade(item, dbContext);
                    var valorIcms = _ObterValorIcms(item, dbContext);

                    var produto = dbContext
                        .Produtos
                        .First(p => p.Codigo == item.CodigoProduto);

                    produto.QuantidadeUltimaCompra = quantidadeConvertida;
                    produto.DataUltimaCompra = item.DataChegada;
                    // ICMS per unit is the item's ICMS total divided by the converted quantity.
                    // For example, 36 over 24 units gives 1.5. A converted quantity of 0 throws
                    // DivideByZeroException.
                    produto.IcmsUltimaCompra = valorIcms / quantidadeConvertida;

                    // A null CustoVenda compares as not greater than zero, so the last purchase
                    // price is kept.
                    if (item.CustoVenda > 0m)
                    {
                        produto.PrecoUnitarioUltimaCompra = item.CustoVenda.Value;
                    }

                    var itemFilialEstoque = dbContext
                        .ItensFiliaisEstoque
                        .Where(p => p.CodigoProduto == item.CodigoProduto)
                        .Where(p => p.CodigoFilial == item.CodigoFilial)
                        .FirstOrDefault();

                    // Branch-level figures are refreshed only when a stock row already exists for
                    // the product and branch; none is created here.
                    if (itemFilialEstoque != null)
                    {
                        itemFilialEstoque.QuantidadeUltimoRecebimento = quantidadeConvertida;
                        itemFilialEstoque.DataUltimoRecebimento = item.DataChegada;

                        itemFilialEstoque.QuantidadeUltimaCompra = quantidadeConvertida;
                        itemFilialEstoque.DataUltimaCompra = item.DataChegada;
                        itemFilialEstoque.IcmsUltimaCompra = valorIcms / quantidadeConvertida;

                        if (item.CustoVenda > 0m)
                        {
                            // Unlike the product price, the branch price is rounded to two
                            // decimals with Math.Round's default midpoint-to-even rule. For
                            // example, 10.125 becomes 10.12.
                            itemFilialEstoque.PrecoUnitarioUltimaCompra = Math.Round(item.CustoVenda.Value, 2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends a new status row that copies the identifying fields of the latest row and
        /// records the new situation and user. It depends on validation having confirmed that a
        /// latest row exists; otherwise the field copies would throw.
        /// </summary>
        private void _AtualizarSituacaoNotaFiscal(int numeroOrdem, int usuarioOid, DateTime dataHora, string situacao, EnterpriseDBContext dbContext)
        {
            var ultimoLogOperacaoEntradaSaida = _ObterUltimoLogOperacaoEntradaSaida((numeroOrdem, dbContext));

            var logOperacaoEntradaSaida = new LogOperacaoEntradaSaida
            {
                DataHora = dataHora,
                EstNota = ultimoLogOperacaoEntradaSaida.EstNota,
                FilialAdicional = ultimoLogOperacaoEntradaSaida.FilialAdicional,
                FilialAtualizada = ultimoLogOperacaoEntradaSaida.FilialAtualizada,
                FilialNotaFiscal = ultimoLogOperacaoEntradaSaida.FilialNotaFiscal,
                NumeroOrdem = ultimoLogOperacaoEntradaSaida.NumeroOrdem,
                TipoNotaFiscal = ultimoLogOperacaoEntradaSaida.TipoNotaFiscal,
                OidUsuario = usuarioOid,
                SituacaoNota = situacao,
            };

            dbContext.LogsOperacaoEntradaSaida.Add(logOperacaoEntradaSaida);
        }

        /// <summary>
        /// Writes an audit row for the confirmation, with an Oid from GerarOid and the note's
        /// number, branch and document number.
        /// </summary>
        private void _GravarLogOperacao(int numeroOrdem, int usuarioOid, DateTime dataHora, EnterpriseDBContext dbContext)
        {
            var notaFiscalEntrada = _ObterNotaFiscalEntrada((numeroOrdem, dbContext));

            var logOperacao = new LogOperacao
            {
                Oid = new GerarOid().Executar<LogOperacao>(dbContext),
                Data = dataHora,
                NumeroOrdem = notaFiscalEntrada.NumeroOrdem,
                Arquivo = "NFENTRACAD",
                UsuarioOid = usuarioOid,
                CodigoOperacao = "A",
                Opcao = "Enterprise API - Nota Fiscal Entrada - Confirmação de Estoque",
                CodigoFilial = notaFiscalEntrada.CodigoFilial,
                NumeroDocumento = notaFiscalEntrada.NumeroNota,
                Referencia = $"Nota confirmada por: API Enterprise - POST /api/NotasFiscaisEntrada/ConfirmacaoEstoque",
                ClienteOid = 7,
                CodigoProduto = string.Empty,
                Sistema = "API",
                HistoricoAlteracao = string.Empty
            };

            dbContext.LogsDeOperacao.Add(logOperacao);
        }

        /// <summary>
        /// True when at least one item of the note still has EstoqueAtualizado null or false.
        /// </summary>
        private static bool _VerificarItemPendenteConfirmacao(int numeroOrdem, EnterpriseDBContext dbContext)
        {
            return dbContext
                .ItensNotasFiscaisEntradas
                .Where(q => q.NumeroOrdem == numeroOrdem)
                .Any(q => q.EstoqueAtualizado == null || !q.EstoqueAtualizado.Value);
        }

        /// <summary>
        /// False when the note has no status log at all, because the null-conditional yields null
        /// and that is not equal to the expected situation.
        /// </summary>
        private bool _VerificarNotaAguardandoConfirmacao(int numeroOrdem, EnterpriseDBContext dbContext)
        {
            var ultimoLogOperacaoEntradaSaida = _ObterUltimoLogOperacaoEntradaSaida((numeroOrdem, dbContext));

            return ultimoLogOperacaoEntradaSaida?.SituacaoNota == SituacaoConferenciaNotaFiscal.AGUARDANDO_CONFIRMACAO_DA_ENTRADA;
        }

        /// <summary>
        /// The TPO integration value must be "S", case-insensitively. A missing output or any other
        /// value means no.
        /// </summary>
        private static bool _VerificarTpoIntegraComControleDeEstoque(string tpo, EnterpriseDBContext dbContext)
        {
            var obterValorIntegracaoTpOInput = new ObterValorIntegracaoTpOInput
            {
                TPO = tpo,
                OidTpoIntegracao = 16099    //TPOINTEGRACAO - ControlaEstoque
            };

            var obterValorIntegracaoTpOOutput = new ObterValorIntegracaoTpO().Executar(obterValorIntegracaoTpOInput, dbContext, true).RBang();

            var valor = obterValorIntegracaoTpOOutput?.Valor;

            if (valor != null && string.Compare(valor, "S", ignoreCase: true) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same rule as the stock-control check, applied to a different integration entry.
        /// </summary>
        private static bool _VerificarTpoAtualizaEstoque(string tpo, EnterpriseDBContext dbContext)
        {
            var obterValorIntegracaoTpOInput = new ObterValorIntegracaoTpOInput
            {
                TPO = tpo,
                OidTpoIntegracao = 15884    //TPOINTEGRACAO - Atualiza Estoque
            };

            var obterValorIntegracaoTpOOutput = new ObterValorIntegracaoTpO().Executar(obterValorIntegracaoTpOInput, dbContext, true).RBang();

            var valor = obterValorIntegracaoTpOOutput?.Valor;

            if (valor != null && string.Compare(valor, "S", ignoreCase: true) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same "S" rule; this flag gates the last-purchase accumulator updates.
        /// </summary>
        private static bool _VerificarTpoAtualizaAcumuladoreEstoque(string tpo, EnterpriseDBContext dbContext)
        {
            var obterValorIntegracaoTpOInput = new ObterValorIntegracaoTpOInput
            {
                TPO = tpo,
                OidTpoIntegracao = 15887     //TPOINTEGRACAO - Atualiza Acumuladores Estoque p/ Compras
            };

            var obterValorIntegracaoTpOOutput = new ObterValorIntegracaoTpO().Executar(obterValorIntegracaoTpOInput, dbContext, true).RBang();

            var valor = obterValorIntegracaoTpOOutput?.Valor;

            if (valor != null && string.Compare(valor, "S", ignoreCase: true) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A note is in transit either when it is a transfer and the branch parameter
        /// PRODUTO_EM_TRANSITO is "S", or when the complement's SaidaCrossDocking is above 7. The
        /// second case applies regardless of the TPO.
        /// </summary>
        private bool _VerificarNotaFiscalEmTransito(NotaFiscalEntrada notaFiscalEntrada, EnterpriseDBContext dbContext)
        {
            if (_VerificarNotaFiscalTransferencia(notaFiscalEntrada) && _ObterParametroProdutoEmTransito(notaFiscalEntrada.CodigoFilial, dbContext))
            {
                return true;
            }

            if (notaFiscalEntrada.ComplementoNotaFiscalEntrada.SaidaCrossDocking > 7)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A transfer is recognised solely by a TPO code that starts with "9". A null TPO would
        /// throw.
        /// </summary>
        private static bool _VerificarNotaFiscalTransferencia(NotaFiscalEntrada notaFiscalEntrada)
        {
            return notaFiscalEntrada.TPO.StartsWith("9");
        }

        /// <summary>
        /// Reads the branch parameter by its internal name and the branch OID. The result is true
        /// only for "S", case-insensitively.
        /// </summary>
        private bool _ObterParametroUtilizaColetorConferenciaEntrada(string codigoFilial, EnterpriseDBContext dbContext)
        {
            var input = new ObterParametroInput
            {
                NomeInterno = Utils.Parametros.NucleoComercial.Filial.UTILIZA_COLETOR_CONFERENCIA_ENTRADA,
                OidItem = _ObterFilialOid((codigoFilial, dbContext))
            };

            var parametroOutput = new ObterParametros().Executar(input, dbContext, true).RBang();

            var valor = parametroOutput?.Valor;

            if (valor != null && string.Compare(valor, "S", ignoreCase: true) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// If the branch code is unknown, the lookup falls back to OID 0. The result is still
        /// decided by whether the returned value is "S".
        /// </summary>
        private bool _ObterParametroProdutoEmTransito(string codigoFilial, EnterpriseDBContext dbContext)
        {
            var input = new ObterParametroInput
            {
                NomeInterno = Utils.Parametros.NucleoComercial.Filial.PRODUTO_EM_TRANSITO,
                OidItem = _ObterFilialOid((codigoFilial, dbContext))
            };

            var parametroOutput = new ObterParametros().Executar(input, dbContext, true).RBang();

            var valor = parametroOutput?.Valor;

            if (valor != null && string.Compare(valor, "S", ignoreCase: true) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same pattern as the other parameter readers, using a ControleDeEstoque
        /// branch parameter.
        /// </summary>
        private bool _ObterParametroTrabalhaConfirmacaoConferenciaEntrada(string codigoFilial, EnterpriseDBContext dbContext)
        {
            var input = new ObterParametroInput
            {
                NomeInterno = Utils.Parametros.ControleDeEstoque.Filial.TRABALHA_CONFIRMACAO_CONFERENCIA_ENTRADA,
                OidItem = _ObterFilialOid((codigoFilial, dbContext))
            };

            var parametroOutput = new ObterParametros().Executar(input, dbContext, true).RBang();

            var valor = parametroOutput?.Valor;

            if (valor != null && string.Compare(valor, "S", ignoreCase: true) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Identifies the note to confirm and the user who performs the confirmation.
        /// </summary>
        public record Input
        {
            public int NumeroOrdem { get; set; }

            public int UsuarioOid { get; set; }
        }

        public record Output
        {
            public bool Sucesso { get; set; }
        }
    }
}
