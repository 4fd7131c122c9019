/*
 * Reports the closing record of a cash register for a given branch code and date. Executar
 * validates the input, then builds the output from the matching FechamentoCaixas row, or returns
 * an ERRO result with code E000A holding the validation message; any exception becomes a result
 * through ObterResultadoOperacaoParaExcecao. The caixa lookup and the closing-record lookup are
 * Memoize-wrapped instance fields. The closing record is requested with the same (filtros,
 * dbContext) pair both in validation and in _ContinuarAposValidacoes.
 */
using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Caixa
{
    using Enterprise.Models;

    /// <summary>
    /// All three fields drive the closing lookup: OidCaixa must be positive and exist, and
    /// CodigoFilial and Data must equal the stored values of one FechamentoCaixas row.
    /// </summary>
    public record ObterStatusCaixaInput {
        public int OidCaixa { get; set; }
        public string CodigoFilial { get; set; } = default!;
        public DateTime Data { get; set; }
    }

    public record ObterStatusCaixaOutPut {
        public int Caixa { get; set; }
        public DateTime DataFechamento { get; set; }
        public string CodigoFilial {  get; set; } = default!;
        /// <summary>
        /// Copied unchanged from the closing row's Integrado column.
        /// </summary>
        public string Integrado { get; set; } = default!;
    }

    public class ObterStatusCaixa
    {
        public ResultadoOperacao<ObterStatusCaixaOutPut> Executar(ObterStatusCaixaInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                // Validation and continuation share the try, so a failing query in either is
                // reported as an exception result rather than thrown.
                var validacoes = _ExecutarValidacoes(filtros, dbContext);
                if (validacoes.DadosValidos)
                {
                    return _ContinuarAposValidacoes(filtros, dbContext);
                }
                else
                {
                    var erro = new ResultadoOperacao<ObterStatusCaixaOutPut>();

                    erro.Resultado = default!;
                    erro.Status = StatusOperacao.ERRO;
                    erro.Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", validacoes.Mensagem } })
                    };

                    return erro;
                }
                
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<ObterStatusCaixaOutPut>.Obter(ex);
            }
        }

        public ResultadoValidacao<string> _ExecutarValidacoes(ObterStatusCaixaInput filtros, EnterpriseDBContext dbContext)
        {
            // The closing-record check does not use the caixa found by the second check. It
            // queries FechamentoCaixas directly by OidCaixa, CodigoFilial and Data, so it can run
            // without dereferencing anything earlier steps produced.
            return new PipelineValidacoes<string>().Adicionar(
                                (_) => filtros.OidCaixa > 0,
                                "Oid do caixa deve ser maior que zero."
            ).Adicionar(
                                (_) => _ObterCaixa(filtros.OidCaixa, dbContext) is not null,
                                $"Caixa não encontrado {filtros.OidCaixa}"
            ).Adicionar(
                                (_) => _ObterRegistroFechamentoCaixa((filtros: filtros, dbContext: dbContext)) is not null,
                                $"Sem registro de fechamento para o caixa {filtros.OidCaixa}"
            ).Executar();
        }

        public ResultadoOperacao<ObterStatusCaixaOutPut> _ContinuarAposValidacoes(ObterStatusCaixaInput filtros, EnterpriseDBContext dbContext)
        {
            var registroFechamentoCaixa = _ObterRegistroFechamentoCaixa((filtros: filtros, dbContext: dbContext));
            var r = new ResultadoOperacao<ObterStatusCaixaOutPut>() {
                Erro = default!,
                Status = StatusOperacao.SUCESSO,
            };
            // Comparing with default means comparing with null for this reference type. When null,
            // Resultado stays null while Status is still SUCESSO. Otherwise a new output object is
            // built, so the caller does not receive the instance the lookup returned.
            r.Resultado = registroFechamentoCaixa != default ? new ObterStatusCaixaOutPut() {
                Caixa = registroFechamentoCaixa.Caixa,
                DataFechamento = registroFechamentoCaixa.DataFechamento,
                CodigoFilial = registroFechamentoCaixa.CodigoFilial,
                Integrado = registroFechamentoCaixa.Integrado
            } : default;
            return r;
        }

        private Func<int, EnterpriseDBContext, CaixaBancaria> _ObterCaixa = new Memoize<
            int,
            EnterpriseDBContext,
            CaixaBancaria>(
                (
                    int oidCaixa,
                    EnterpriseDBContext dbContext) =>
                {
                    // SingleOrDefault throws if several CaixaBancaria rows share the Oid;
                    // Executar's catch converts that into a result.
                    var item = dbContext
                        .CaixaBancaria
                        .Where(x => x.Oid == oidCaixa)
                        .SingleOrDefault();

                    dbContext.DisposeEntity(item);

                    return item!;

                }).Memoize();
        /// <summary>
        /// The key is a tuple of the input record and the context. Since ObterStatusCaixaInput is a
        /// record, two separate input objects with equal OidCaixa, CodigoFilial and Data compare
        /// equal in that tuple.
        /// </summary>
        private Func<(ObterStatusCaixaInput filtros, EnterpriseDBContext dbContext), ObterStatusCaixaOutPut> _ObterRegistroFechamentoCaixa = new MemoizeOneArgument<
            (ObterStatusCaixaInput filtros, EnterpriseDBContext dbContext), ObterStatusCaixaOutPut>(
                (input) =>
                {
                    // Data is matched with ==, so the time of day must match as well as the date.
                    // FirstOrDefault has no ordering, so with several matches it takes whichever
                    // row the database returns first, and unlike the caixa lookup it does not
                    // throw.
                    var item = input.dbContext
                        .FechamentoCaixas
                        .Where(x => x.oidCaixa == input.filtros.OidCaixa && x.DataFechamento == input.filtros.Data && x.CodigoFilial == input.filtros.CodigoFilial)
                        .FirstOrDefault();

                    // The entity is mapped to the output type here, so the lookup yields null
                    // rather than an entity when nothing matches; that null is what the third
                    // validation tests.
                    ObterStatusCaixaOutPut? r = item == default
                    ? null
                    : new ObterStatusCaixaOutPut() {
                        Caixa = item.oidCaixa,
                        DataFechamento = item.DataFechamento,
                        CodigoFilial = item.CodigoFilial,
                        Integrado = item.Integrado
                    };

                    return r;
                }).Memoize();
    }
}
