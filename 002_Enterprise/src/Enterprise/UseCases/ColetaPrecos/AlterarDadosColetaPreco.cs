/*
 * Updates the payment form, freight, other expenses and draft note of a price collection record
 * found through an external-access identifier, then returns the updated record with the supplier's
 * draft lines. Executar first runs _ExecutarValidacoes, which loads the record, the payment form
 * and its additional-data row. Only when every check passes does _ContinuarAposValidacoes load the
 * record again through the same lookup, save the four fields and read the drafts with raw SQL. The
 * validation reads run before the transaction opens, while the write and the draft query run
 * inside it.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System.Net;

namespace Enterprise.UseCases.ColetaPrecos
{
    public class AlterarDadosColetaPreco
    {
        /// <summary>
        /// Null ValorFrete, ValorOutrasDespesas or Observacao pass validation and are then written
        /// to the record as null.
        /// </summary>
        public record AlterarDadosColetaPrecoInput
        {
            public int FormaDePagamentoOID { get; set; }
            public decimal? ValorFrete { get; set; }
            public decimal? ValorOutrasDespesas { get; set; }
            public string? Observacao { get; set; }
        };

        public record AlterarDadosColetaPrecoOutput
        {
            public HistoricoRecado HistoricoRecado { get; set; }
            public List<RascunhoFornecedorColeta> RascunhoFornecedorColeta { get; set; }
        };

        /// <summary>
        /// IdentificadorAcessoExterno may be a URL-encoded path, and only its last segment is
        /// looked up. Any exception is caught and turned into an error result.
        /// </summary>
        public ResultadoOperacao<AlterarDadosColetaPrecoOutput> Executar(AlterarDadosColetaPrecoInput dados, string IdentificadorAcessoExterno, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                var ResultadoValidacao = _ExecutarValidacoes(IdentificadorAcessoExterno, dados, dbContext);

                // Opened after validation, so the validation reads run outside the transaction.
                transactionContext.BeginTransaction(dbContext);

                var resultadoOperacao = ResultadoValidacao.DadosValidos switch
                {
                    false => new ResultadoOperacao<AlterarDadosColetaPrecoOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                            {
                                { "%mensagem", ResultadoValidacao.Mensagem }
                            })
                        }
                    },
                    _ => _ContinuarAposValidacoes(IdentificadorAcessoExterno, dados, dbContext)
                };

                // Reached on both branches. On the error branch this class has written nothing, so
                // the commit applies no changes.
                transactionContext.Commit();

                return resultadoOperacao;
            }
            catch (Exception excecao)
            {
                // Undoes the SaveChanges in _ContinuarAposValidacoes if a later step, such as the
                // draft query, throws.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<AlterarDadosColetaPrecoOutput>.Obter(excecao);
            }
        }

        public ResultadoValidacao<AlterarDadosColetaPrecoInput> _ExecutarValidacoes(string identificadorAcessoExterno, AlterarDadosColetaPrecoInput dados, EnterpriseDBContext dbContext)
        {
            var HistoricoRecado = _ObterDadosAposUrlTratada(identificadorAcessoExterno, dbContext);
            var FormaDePagar = _ObterFormaDePagamento(dados.FormaDePagamentoOID, dbContext);
            var DadoAdicional = _ValidarCondicaoPagamento(dados.FormaDePagamentoOID, dbContext);
            // Null amounts pass, 0 passes and -0.01 fails. An Observacao of 254 characters passes
            // and one of 255 fails. The additional-data text is upper-cased before the comparison,
            // so "s" and "S" both pass.
            return new PipelineValidacoes<AlterarDadosColetaPrecoInput>(dados)
                .Adicionar(_ => dados.ValorFrete >= 0 || dados.ValorFrete == null,
                    "É necessário que o valor do frete seja maior ou igual a 0.")
                .Adicionar(_ => dados.ValorOutrasDespesas >= 0 || dados.ValorOutrasDespesas == null,
                    "É necessário que o valor das outras despesas seja maior ou igual a 0.")
                .Adicionar(_ => dados.Observacao == null || dados.Observacao.Length <= 254,
                    "Campo Observação deve ter no máximo 254 caracteres.")
                .Adicionar(_ => HistoricoRecado != null,
                    "Coleta não encontrada.")
                .Adicionar(_ => HistoricoRecado.Validade != null,
                    "Prazo de preenchimento da Coleta não informado")
                .Adicionar(_ => HistoricoRecado.Validade >= new ObterDataHoraBD().Executar(dbContext),
                    "O prazo para preenchimento da Coleta expirou")
                .Adicionar(_ => FormaDePagar != null,
                    "Forma de pagamento não cadastrada")
                .Adicionar(_ => DadoAdicional != null && DadoAdicional?.ValorTexto?.ToUpper() == "S",
                    $"Forma de pagamento {FormaDePagar?.Nome ?? "desconhecida"} não configurada para ser utilizada na compra (dado adicional {DadoAdicional?.ValorTexto?.ToUpper()} <> S).")
                .Executar();
        }

        /// <summary>
        /// Returns the additional-data row that marks the form as usable in purchases. It returns
        /// null when the form is missing, has Excluido set, or lacks that row. Unlike
        /// _ObterFormaDePagamento, this lookup skips excluded forms, so an excluded form fails the
        /// last check rather than the "not registered" one.
        /// </summary>
        private Aditivo? _ValidarCondicaoPagamento(int oidFormaDePagar, EnterpriseDBContext dbContext)
        {
            var FormaDePagar = dbContext.FormasDePagar
                .Select(x => x)
                .Include(x => x.Aditivos)
                .Where(x => x.Oid == oidFormaDePagar && !x.Excluido)
                .SingleOrDefault();

            return FormaDePagar?.Aditivos?
                    .Where(y => y.DadoAdicionalOid == Oid.DadoAdicional.FormaDePagar.UTILIZADO_NA_COMPRA)
                    .FirstOrDefault();
        }

        private HistoricoRecado? _ObterDadosAposUrlTratada(string url, EnterpriseDBContext dbContext)
        {
            // For example, "a%2Fb%2FXYZ" decodes to "a/b/XYZ", and its last segment "XYZ" becomes
            // the key. An input with no slash is used whole.
            var urlTraduzida = WebUtility.UrlDecode(url);
            var buscarIdentificador = urlTraduzida.Split("/").Last();
            return _ObterDadosHistoricoRecado((buscarIdentificador, dbContext));
        }

        /// <summary>
        /// Keyed by the identifier and the context together, so the validation call and the call in
        /// _ContinuarAposValidacoes pass the same key for the same input and context.
        /// SingleOrDefault throws if two records share the identifier.
        /// </summary>
        private Func<(string identificadorAcessoExterno, EnterpriseDBContext), HistoricoRecado?> _ObterDadosHistoricoRecado = new MemoizeOneArgument<(string identificadorAcessoExterno, EnterpriseDBContext dbContext), HistoricoRecado?>(identificadorAcessoExterno =>
        {
            return identificadorAcessoExterno
                .dbContext
                .HistoricoRecado
                .Where(x => x.IdentificadorAcessoExterno == identificadorAcessoExterno.identificadorAcessoExterno)
                .SingleOrDefault() ?? null;
        }).Memoize();

        /// <summary>
        /// Matches on Oid alone, without the Excluido filter.
        /// </summary>
        public FormaDePagar? _ObterFormaDePagamento(int? oidFormaDePagamento, EnterpriseDBContext dbContext)
        {
            var FormaDePagar = dbContext.FormasDePagar
                .Where(x => x.Oid == oidFormaDePagamento)
                .SingleOrDefault();

            return FormaDePagar ?? null;
        }

        public List<RascunhoFornecedorColeta> _ObterRascunhoFornecedorColeta(string identificadorAcessoExterno, EnterpriseDBContext dbContext)
        {
            // Returns the draft lines of the record's supplier whose collection detail belongs to
            // the item the record points to (d.RCOLETA = HR.RITEM). FromSqlRaw sends the {0}
            // placeholder as a parameter rather than splicing it into the text.
            var query = @"SELECT RFC.RFORNECEDOR, RFC.RDETALHECOLETA, RFC.QUANTIDADE,
                          RFC.PRECOUNITARIO, RFC.PRAZOENTREGAEMDIAS, RFC.OID FROM HistoricoRecado HR
                        LEFT JOIN  RASCUNHOFORNECEDORCOLETA RFC on RFC.rFornecedor = HR.RFORNECEDOR 
                        join DETALHECOLETA d on d.RCOLETA = hr.RITEM and d.OID = rfc.RDETALHECOLETA
                        where  HR.IdentificadorAcessoExterno = {0} ";

            var rascunhoFornecedorColeta = dbContext.RascunhoFornecedorColeta
                .FromSqlRaw(query, identificadorAcessoExterno)
                .ToList();

            return rascunhoFornecedorColeta;
        }

        private ResultadoOperacao<AlterarDadosColetaPrecoOutput> _ContinuarAposValidacoes(string identificadorAcessoExterno, AlterarDadosColetaPrecoInput dados, EnterpriseDBContext dbContext)
        {
            var historicoRecado = _ObterDadosAposUrlTratada(identificadorAcessoExterno, dbContext);
            // Only these four fields change before the entity is marked modified and saved inside
            // the open transaction.
            historicoRecado.FormaDePagarOid = dados.FormaDePagamentoOID;
            historicoRecado.ValorFrete = dados.ValorFrete;
            historicoRecado.ValorOutrasDespesas = dados.ValorOutrasDespesas;
            historicoRecado.ObservacaoRascunho = dados.Observacao;

            dbContext.Update(historicoRecado);
            dbContext.SaveChanges();

            // Passes the identifier stored on the record rather than the encoded input, so the
            // query's equality test matches.
            var rascunhoFornecedorColeta = _ObterRascunhoFornecedorColeta(historicoRecado.IdentificadorAcessoExterno, dbContext);

            return new ResultadoOperacao<AlterarDadosColetaPrecoOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new AlterarDadosColetaPrecoOutput
                {
                    HistoricoRecado = historicoRecado,
                    RascunhoFornecedorColeta = rascunhoFornecedorColeta
                },
                Erro = null
            };
        }
    }
}
