/*
 * Imports one month's fiscal stock for a branch and records it as that month's average-cost
 * closing. Executar opens a transaction, runs _ExecutarValidacoes against the database and then,
 * unless dryRun is set, hands the input to _ContinuarAposValidacoes. Per product, that method
 * upserts an EncerramentoMensalCustoMedioFilial row, overwrites the ITEMFILEST opening balance and
 * cost with raw SQL, and adds a LogOperacao. It then saves and moves three branch parameters to
 * the imported period. Any exception rolls the transaction back, so a failure undoes the whole
 * import, including the raw SQL updates.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.ETL.Contratos;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;

namespace Enterprise.UseCases.ETL
{
    using Enterprise.Models; // aqui dentro: as entidades vêm antes dos namespaces Enterprise.UseCases.Pessoa, .Produto, .Filial...
    /// <summary>
    /// Holds no per-call state besides the four lookup delegate fields at the bottom, whose results
    /// depend on the instance and on the context passed in the tuple.
    /// </summary>
    public class CadastrarEstoqueFiscalETL
    {
        public ResultadoOperacao<CadastrarEstoqueFiscalETLOutput> Executar(CadastrarEstoqueFiscalETLInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext, bool dryRun = false)
        {
            try
            {
                // The transaction starts before validation because the validation rules themselves
                // query the database through the same context.
                transactionContext.BeginTransaction(dbContext);

                // A null payload skips every rule and yields a generic invalid result, so the
                // later dados.UsuarioOid.Value is reached only when validation passed, which
                // requires UsuarioOid.HasValue.
                var resultadoValidacao = dados != null ? _ExecutarValidacoes(dados, dbContext) : new DadosInvalidosValidacao<CadastrarEstoqueFiscalETLInput>().ObterResutadoInvalidoInputDados();

                // Three outcomes: valid and real run writes data, valid and dry run returns
                // SUCCESS with a null Resultado, invalid returns ERRO E000A with the pipeline
                // message substituted for %mensagem.
                var resultadoOperacao = resultadoValidacao.DadosValidos
                    ? !dryRun
                        ? _ContinuarAposValidacoes(dados.UsuarioOid.Value, dados, dbContext)
                        : new ResultadoOperacao<CadastrarEstoqueFiscalETLOutput>
                        {
                            Resultado = null,
                            Status = StatusOperacao.SUCESSO,
                            Erro = null
                        }
                    : new ResultadoOperacao<CadastrarEstoqueFiscalETLOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar(
                                    "E000A",
                                    new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
                        }
                    };

                // On a validation failure nothing was written, yet the non-dry path still commits;
                // only the status in the result tells the caller it failed.
                if (dryRun)
                {
                    // Clearing the tracker before rolling back keeps entities loaded or added
                    // during validation from surviving in a context the caller may keep using.
                    dbContext.ChangeTracker.Clear();
                    transactionContext.Rollback();
                }
                else
                {
                    transactionContext.Commit();
                }

                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                // In the failure path the tracker is cleared only for dry runs; a real run leaves
                // the tracked entities in place after the rollback.
                if (dryRun)
                {
                    dbContext.ChangeTracker.Clear();
                }

                transactionContext.Rollback();
                // Exceptions are turned into a ResultadoOperacao rather than rethrown, including
                // the one thrown by _AlterarParametro.
                return ObterResultadoOperacaoParaExcecao<CadastrarEstoqueFiscalETLOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<CadastrarEstoqueFiscalETLInput> _ExecutarValidacoes(CadastrarEstoqueFiscalETLInput dados, EnterpriseDBContext dbContext)
        {
            // Last day of the requested month, used only by the final header rule. For Mes 2 of a
            // leap year DaysInMonth gives 29. The lambda is evaluated only when that rule runs,
            // after the Ano and Mes range rules, so an out-of-range month is reported by those
            // rules first.
            var obterFimPeriodo = new MemoizeNoArguments<DateTime>(() => new DateTime(dados.Ano, dados.Mes, DateTime.DaysInMonth(dados.Ano, dados.Mes))).Memoize();

            // The branch parameter lookup and its parsed date are each wrapped in
            // MemoizeNoArguments, so the three parameter rules and their messages share these
            // delegates instead of building separate lookups.
            var obterParametroDataAtualizacaoCusto = new MemoizeNoArguments<ResultadoOperacao<ObterParametroOutput>>(() =>
                _ObterParametro((dados.CodigoFilial?.Trim(), Enterprise.Utils.Parametros.ControleDeEstoque.Filial.DATA_ATUALIZACAO_CUSTO, dbContext))).Memoize();

            var obterDataAtualizacaoCusto = new MemoizeNoArguments<DateTime?>(() =>
                _ConverterTextoEmData(obterParametroDataAtualizacaoCusto().Resultado?.Valor)).Memoize();

            // Rules are evaluated in the order added; later rules still guard against null
            // themselves (Produtos ??, produto?.) rather than relying on earlier ones.
            var pipeline = new PipelineValidacoes<CadastrarEstoqueFiscalETLInput>(dados)
                .Adicionar(dados => dados.UsuarioOid.HasValue, "É obrigatório informar Oid do usuário no payload (UsuarioOid).")
                .Adicionar(dados => !string.IsNullOrWhiteSpace(dados.CodigoFilial), "Código da filial é obrigatório.")
                .Adicionar(dados => _ObterFilial((dados.CodigoFilial?.Trim(), dbContext)) != null, dados => $"Filial [{dados.CodigoFilial}] não cadastrada.")
                .Adicionar(dados => dados.Ano > 1900 && dados.Ano <= DateTime.Now.Year, dados => $"Ano informado [{dados.Ano}] inválido.")
                .Adicionar(dados => dados.Mes > 0 && dados.Mes <= 12, dados => $"Mes informado [{dados.Mes}] inválido. São aceitos valores de 1 a 12.")
                .Adicionar(dados => dados.Produtos != null && dados.Produtos.Count > 0, "É necessário informar ao menos um produto para importação do estoque fiscal.")
                .Adicionar(dados => _ValidarCodigosProdutosUnicos(dados), "Não é permitido informar código de produto repetido na lista de produtos.")
                // Valida a existencia do parametro DATA_ATUALIZACAO_CUSTO da filial informada.
                .Adicionar(dados => ValidarResultadoOperacao.Executar(obterParametroDataAtualizacaoCusto()), dados => obterParametroDataAtualizacaoCusto().Erro.Mensagem)
                // Valida o conteudo do parâmetro: se estiver preenchido, precisa ser uma data valida.
                .Adicionar(dados =>
                    string.IsNullOrWhiteSpace(obterParametroDataAtualizacaoCusto().Resultado?.Valor) || obterDataAtualizacaoCusto().HasValue,
                    dados => $"Parâmetro [Data de atualização do custo] da filial [{dados.CodigoFilial}] está com valor inválido [{obterParametroDataAtualizacaoCusto().Resultado?.Valor}].")
                // Valida se o parâmetro DATA_ATUALIZACAO_CUSTO nao é maior que o ultimo dia do periodo informado.
                .Adicionar(dados => !obterDataAtualizacaoCusto().HasValue || obterDataAtualizacaoCusto().Value.Date <= obterFimPeriodo().Date,
                    dados => $"Parâmetro [Data de atualização do custo] da filial [{dados.CodigoFilial}] não pode ser maior que o período [{dados.Mes:D2}/{dados.Ano}] informado. Valor do parâmetro [{obterDataAtualizacaoCusto().Value:dd/MM/yy}].");

            // Product rules are appended per item after the header rules; with a null list the
            // loop adds nothing and the header rule on Produtos reports the problem.
            foreach (var produto in dados.Produtos ?? ImmutableList<CadastrarEstoqueFiscalItemETLInput>.Empty)
            {
                // The trimmed code is captured per iteration, so each lambda below refers to its
                // own product.
                string codigoProduto = produto?.CodigoProduto?.Trim();

                // The GetValueOrDefault checks treat a missing value as 0, so a null quantity or
                // cost is reported only by the "obrigatória" rules, not also as negative.
                pipeline
                    .Adicionar(dados => produto != null, "Os dados de um produto do estoque fiscal não podem ser vazios.")
                    .Adicionar(dados => !string.IsNullOrWhiteSpace(codigoProduto), "Código do produto é obrigatório.")
                    .Adicionar(dados => produto?.QuantidadeFiscal != null, dados => $"Quantidade Fiscal é obrigatória para o produto [{codigoProduto}].")
                    .Adicionar(dados => produto?.CustoMedioUnitario != null, dados => $"Custo Médio Unitário é obrigatório para o produto [{codigoProduto}].")
                    .Adicionar(dados => (produto?.QuantidadeFiscal).GetValueOrDefault() >= 0, dados => $"Quantidade Fiscal do produto [{codigoProduto}] não pode ser negativa.")
                    .Adicionar(dados => (produto?.CustoMedioUnitario).GetValueOrDefault() >= 0, dados => $"Custo Médio Unitário do produto [{codigoProduto}] não pode ser negativo.")
                    .Adicionar(dados => produto?.QuantidadeFiscal == null || _ValidarQuantidadeCasasDecimais(produto.QuantidadeFiscal.Value, 3), dados => $"Quantidade Fiscal do produto [{codigoProduto}] deve possuir no máximo 3 casas decimais.")
                    .Adicionar(dados => produto?.CustoMedioUnitario == null || _ValidarQuantidadeCasasDecimais(produto.CustoMedioUnitario.Value, 5), dados => $"Custo Médio Unitário do produto [{codigoProduto}] deve possuir no máximo 5 casas decimais.")
                    .Adicionar(dados => _ObterProduto((codigoProduto, dbContext)) != null, dados => $"Produto [{codigoProduto}] não cadastrado.")
                    .Adicionar(dados => _ObterItemFilialEstoque((dados.CodigoFilial?.Trim(), codigoProduto, dbContext)) != null, dados => $"Produto [{codigoProduto}] não possui estoque cadastrado para a filial [{dados.CodigoFilial}].")
                    .Adicionar(dados =>
                        produto?.QuantidadeFiscal == null ||
                        produto?.CustoMedioUnitario == null ||
                        produto.QuantidadeFiscal.Value <= 0 ||
                        produto.CustoMedioUnitario.Value > 0,
                        dados => $"Custo Médio Unitário do produto [{codigoProduto}] deve ser maior que 0 quando a Quantidade Fiscal informada for maior que 0.");
            }

            return pipeline.Executar();
        }

        /// <summary>
        /// Assumes validation has passed: CodigoFilial, Produtos, each CodigoProduto,
        /// QuantidadeFiscal and CustoMedioUnitario are dereferenced without null checks.
        /// </summary>
        public ResultadoOperacao<CadastrarEstoqueFiscalETLOutput> _ContinuarAposValidacoes(int oidUsuario, CadastrarEstoqueFiscalETLInput dados, EnterpriseDBContext dbContext)
        {
            string codigoFilial = dados.CodigoFilial.Trim();

            foreach (var produto in dados.Produtos)
            {
                string codigoProduto = produto.CodigoProduto.Trim();

                // The three steps differ in timing. The closing row and the log are only tracked
                // until SaveChanges, while the ITEMFILEST update runs on the database at once
                // inside the open transaction.
                _IncluirOuAtualizarEncerramentoMensal(codigoFilial, dados.Ano, dados.Mes, codigoProduto, produto, dbContext);
                _AtualizarAcumuladoresIniciaisEstoque(codigoFilial, codigoProduto, produto, dbContext);
                _IncluirLog(codigoFilial, codigoProduto, oidUsuario, dados.Ano, dados.Mes, dbContext);
            }

            // Saving happens before the parameters change, so every closing and log row has been
            // written when the branch is moved to the new period.
            dbContext.SaveChanges();
            // Parameters are updated once per import, not per product, and a failure here throws
            // and rolls back everything written above.
            _AtualizarParametrosFilial(codigoFilial, dados.Ano, dados.Mes, dbContext);

            var output = new CadastrarEstoqueFiscalETLOutput
            {
                EstoqueFiscal = _GerarOutput(dados)
            };

            return new ResultadoOperacao<CadastrarEstoqueFiscalETLOutput>
            {
                Resultado = output,
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Upsert keyed on year, month, branch and product, so re-importing the same period
        /// overwrites the earlier closing values.
        /// </summary>
        private void _IncluirOuAtualizarEncerramentoMensal(string codigoFilial, int ano, int mes, string codigoProduto, CadastrarEstoqueFiscalItemETLInput produto, EnterpriseDBContext dbContext)
        {
            var encerramento = dbContext.EncerramentosMensaisCustoMedioFilial
                .SingleOrDefault(x => x.Ano == ano && x.Mes == mes && x.CodigoFilial == codigoFilial && x.CodigoProduto == codigoProduto);

            if (encerramento == null)
            {
                encerramento = new EncerramentoMensalCustoMedioFilial
                {
                    Ano = ano,
                    Mes = mes,
                    CodigoFilial = codigoFilial,
                    CodigoProduto = codigoProduto
                };

                dbContext.Add(encerramento);
            }

            // Only cost and balance come from the input; every tax and second-currency average is
            // reset to 0 on both insert and update.
            encerramento.CustoMedioUnitario = produto.CustoMedioUnitario.Value;
            encerramento.IcmsMedioUnitario = 0;
            encerramento.CustoMedioUnitarioSegundaMoeda = 0;
            encerramento.SaldoEstoque = produto.QuantidadeFiscal.Value;
            encerramento.CreditoIcmsMedio = 0;
            encerramento.STMedia = 0;
            encerramento.PISMedio = 0;
            encerramento.COFINSMedio = 0;
            encerramento.BaseSTMedia = 0;
            encerramento.ICMSOperacaoMedio = 0;
        }

        private void _AtualizarAcumuladoresIniciaisEstoque(string codigoFilial, string codigoProduto, CadastrarEstoqueFiscalItemETLInput produto, EnterpriseDBContext dbContext)
        {
            // Precision and scale match the validation limits: 3 decimal places for the quantity
            // and 5 for the cost, so an accepted value is sent unrounded.
            var parametroSaldoInicial = new SqlParameter("@saldoInic", System.Data.SqlDbType.Decimal)
            {
                Precision = 18,
                Scale = 3,
                Value = produto.QuantidadeFiscal.Value
            };

            var parametroCustoInicial = new SqlParameter("@custoInic", System.Data.SqlDbType.Decimal)
            {
                Precision = 17,
                Scale = 5,
                Value = produto.CustoMedioUnitario.Value
            };

            var parametroFilial = new SqlParameter("@filial", codigoFilial);
            var parametroProduto = new SqlParameter("@codPro", codigoProduto);

            // Raw SQL bypasses the change tracker, so clearing the tracker does not undo it; only
            // the transaction rollback does. The balance is converted to float in SQL while the
            // cost is written as the decimal parameter.
            dbContext.Database.ExecuteSqlRaw(@"UPDATE ITEMFILEST
                  SET SaldoInic = CONVERT(float, @saldoInic),
                      CustoInic = @custoInic
                  WHERE Filial = @filial
                    AND CodPro = @codPro",
                parametroSaldoInicial,
                parametroCustoInicial,
                parametroFilial,
                parametroProduto);
        }

        private void _AtualizarParametrosFilial(string codigoFilial, int ano, int mes, EnterpriseDBContext dbContext)
        {
            // A December closing moves the process year forward. For month 12 of year N, ANOPROC
            // becomes N+1 and ULTIMO_MES_CUSTO_MEDIO becomes 12. For month 5 of year N, they
            // become N and 5.
            var anoProcesso = mes == 12 ? ano + 1 : ano;
            // Stored as "dd/MM/yy", which is the first format _ConverterTextoEmData tries when a
            // later import reads it back.
            var dataAtualizacaoCusto = new DateTime(ano, mes, DateTime.DaysInMonth(ano, mes));

            _AlterarParametro(codigoFilial, Enterprise.Utils.Parametros.ControleDeEstoque.Filial.ANOPROC, anoProcesso.ToString(), dbContext);
            _AlterarParametro(codigoFilial, Enterprise.Utils.Parametros.ControleDeEstoque.Filial.ULTIMO_MES_CUSTO_MEDIO, mes.ToString(), dbContext);
            _AlterarParametro(codigoFilial, Enterprise.Utils.Parametros.ControleDeEstoque.Filial.DATA_ATUALIZACAO_CUSTO, dataAtualizacaoCusto.ToString("dd/MM/yy"), dbContext);
        }

        private void _AlterarParametro(string codigoFilial, string nomeInterno, string novoValor, EnterpriseDBContext dbContext)
        {
            var resultado = new AlterarParametro().Executar(new AlterarParametroInput
            {
                CodigoFilial = codigoFilial,
                NomeInterno = nomeInterno,
                NovoValor = novoValor
            }, dbContext);

            // Turns an ERRO result into an exception so the catch in Executar rolls back the whole
            // import.
            if (resultado.Status == StatusOperacao.ERRO)
            {
                throw new Exception($"Erro ao atualizar parâmetro [{nomeInterno}] da filial [{codigoFilial}]: {resultado.Erro.Mensagem}");
            }
        }

        private void _IncluirLog(string codigoFilial, string codigoProduto, int oidUsuario, int ano, int mes, EnterpriseDBContext dbContext)
        {
            // One log entry per product, with its Oid from GerarOid and its timestamp from the
            // database clock, not the application server.
            var log = new LogOperacao
            {
                Oid = new GerarOid().Executar<LogOperacao>(dbContext),
                NumeroOrdem = 0,
                Arquivo = "ITEMFILEST",
                Data = new ObterDataHoraBD().Executar(dbContext),
                UsuarioOid = oidUsuario,
                CodigoOperacao = "A",
                Opcao = "API Enterprise/ Importacao estoque fiscal via ETL",
                CodigoFilial = codigoFilial,
                NumeroDocumento = string.Empty,
                Referencia = $"Migração Estoque Fiscal - Encerramento custo médio referente ao Mês [{mes:D2}], Ano [{ano}]",
                ClienteOid = 7,
                CodigoProduto = codigoProduto,
                Sistema = "API",
                HistoricoAlteracao = string.Empty
            };

            dbContext.Add(log);
        }

        /// <summary>
        /// Echoes the validated input with trimmed codes, not values read back from the database.
        /// </summary>
        private EstoqueFiscalETLOutput _GerarOutput(CadastrarEstoqueFiscalETLInput dados)
        {
            return new EstoqueFiscalETLOutput
            {
                UsuarioOid = dados.UsuarioOid.Value,
                CodigoFilial = dados.CodigoFilial?.Trim(),
                Ano = dados.Ano,
                Mes = dados.Mes,
                Produtos = (dados.Produtos ?? ImmutableList<CadastrarEstoqueFiscalItemETLInput>.Empty)
                    .Select(produto => new EstoqueFiscalItemETLOutput
                    {
                        CodigoProduto = produto.CodigoProduto?.Trim(),
                        QuantidadeFiscal = produto.QuantidadeFiscal.Value,
                        CustoMedioUnitario = produto.CustoMedioUnitario.Value
                    })
                    .ToImmutableList()
            };
        }

        private bool _ValidarQuantidadeCasasDecimais(decimal valor, int quantidadeCasasDecimais)
        {
            // True when rounding changes nothing. With 3 places, 1.25 stays 1.25 and passes, while
            // 1.2345 rounds to 1.234, differs from the input and fails.
            return Math.Round(valor, quantidadeCasasDecimais) == valor;
        }

        private bool _ValidarCodigosProdutosUnicos(CadastrarEstoqueFiscalETLInput dados)
        {
            // Blank or null items are skipped here and reported by the per-product rules, so they
            // never count as duplicates of each other.
            var codigosProdutos = (dados.Produtos ?? ImmutableList<CadastrarEstoqueFiscalItemETLInput>.Empty)
                .Where(produto => !string.IsNullOrWhiteSpace(produto?.CodigoProduto))
                .Select(produto => produto.CodigoProduto.Trim())
                .ToList();

            return codigosProdutos.Count == codigosProdutos.Distinct(StringComparer.OrdinalIgnoreCase).Count();
        }

        /// <summary>
        /// Returns null for blank text, letting the caller treat an empty parameter as no date.
        /// </summary>
        private DateTime? _ConverterTextoEmData(string valor)
        {
            if (string.IsNullOrWhiteSpace(valor))
            {
                return null;
            }

            // Formats are tried exactly and in order with the pt-BR culture before the looser
            // parses, so a day-first value like the "dd/MM/yy" text written by
            // _AtualizarParametrosFilial is not read month-first.
            string[] formatos =
            {
                "dd/MM/yy",
                "dd/MM/yyyy",
                "yyyy/MM/dd HH:mm:ss.fff",
                "yyyy-MM-dd HH:mm:ss.fff",
                "yyyy-MM-dd",
                "yyyy/MM/dd"
            };

            if (DateTime.TryParseExact(valor.Trim(), formatos, CultureInfo.GetCultureInfo("pt-BR"), DateTimeStyles.None, out DateTime resultado))
            {
                return resultado;
            }

            // Fallbacks: a lenient pt-BR parse, then an invariant-culture parse; null only if all
            // three fail.
            if (DateTime.TryParse(valor.Trim(), CultureInfo.GetCultureInfo("pt-BR"), DateTimeStyles.None, out resultado))
            {
                return resultado;
            }

            if (DateTime.TryParse(valor.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out resultado))
            {
                return resultado;
            }

            return null;
        }

        /// <summary>
        /// The lookup delegates are instance fields wrapped with MemoizeOneArgument, and their
        /// argument is the whole tuple including the context. The codes passed in are already
        /// trimmed by the callers.
        /// </summary>
        private Func<(string codigoFilial, EnterpriseDBContext dbContext), Filial> _ObterFilial = new MemoizeOneArgument<(string codigoFilial, EnterpriseDBContext dbContext), Filial>(input => input.dbContext.Filiais.SingleOrDefault(x => x.CodigoFilial == input.codigoFilial)).Memoize();
        private Func<(string codigoProduto, EnterpriseDBContext dbContext), Produto> _ObterProduto = new MemoizeOneArgument<(string codigoProduto, EnterpriseDBContext dbContext), Produto>(input => input.dbContext.Produtos.SingleOrDefault(x => x.Codigo == input.codigoProduto)).Memoize();
        private Func<(string codigoFilial, string codigoProduto, EnterpriseDBContext dbContext), ItemFilialEstoque> _ObterItemFilialEstoque = new MemoizeOneArgument<(string codigoFilial, string codigoProduto, EnterpriseDBContext dbContext), ItemFilialEstoque>(input => input.dbContext.ItensFiliaisEstoque.SingleOrDefault(x => x.CodigoFilial == input.codigoFilial && x.CodigoProduto == input.codigoProduto)).Memoize();
        /// <summary>
        /// The parameter lookup returns a ResultadoOperacao rather than a value, so the first
        /// parameter rule can report its Erro.Mensagem when ValidarResultadoOperacao rejects it.
        /// </summary>
        private Func<(string codigoFilial, string nomeInterno, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>> _ObterParametro = new MemoizeOneArgument<(string codigoFilial, string nomeInterno, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>>(input => new ObterParametros().Executar(new ObterParametroInput { CodigoFilial = input.codigoFilial, NomeInterno = input.nomeInterno }, input.dbContext, false)).Memoize();
    }
}
