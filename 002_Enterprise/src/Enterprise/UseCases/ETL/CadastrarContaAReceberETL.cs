/*
 * Registers an accounts-receivable entry from an ETL payload inside a database transaction.
 * Executar opens the transaction and runs _ExecutarValidacoes. Only when every check passes and
 * dryRun is false does it call _ContinuarAposValidacoes, which builds a ContaAReceber, saves it,
 * and returns the normalized input from _GerarOutput. A dry run validates against the database,
 * then clears the change tracker and rolls back; otherwise the transaction is committed. The
 * client, branch, TPO and general-parameter lookups are instance fields used by both validation
 * and persistence, and any exception becomes an error result after a rollback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.ETL.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.ETL
{
    using Enterprise.Models; // aqui dentro: as entidades vêm antes dos namespaces Enterprise.UseCases.Pessoa, .Produto, .Filial...
    /// <summary>
    /// The lookup fields are created once per instance, so whatever reuse their memoize wrappers
    /// give spans every Executar call on that instance. They are keyed by an argument tuple that
    /// includes the DbContext.
    /// </summary>
    public class CadastrarContaAReceberETL
    {
        /// <summary>
        /// Upper bound shared by the trimmed document number and the untrimmed Historico; both
        /// checks compare string length, so 254 characters pass and 255 fail.
        /// </summary>
        private const int TamanhoMaximoTextoItem = 254;
        /// <summary>
        /// Written to TipoDeCobrancaOid on every new record; no payload field can change it.
        /// </summary>
        private const int TipoDeCobrancaCarteiraOid = 2485;
        /// <summary>
        /// Returns SUCESSO with a null Resultado for a valid dry run, and SUCESSO with the
        /// normalized data for a real run. It returns ERRO with code E000A and the validation
        /// message when a check fails, and the exception mapping when something throws.
        /// </summary>
        public ResultadoOperacao<CadastrarContaAReceberETLOutput> Executar(CadastrarContaAReceberETLInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext, bool dryRun = false)
        {
            try
            {
                // Started before validation so the existence and duplicate lookups and the later
                // insert all run in the same transaction.
                transactionContext.BeginTransaction(dbContext);

                // A null payload skips the pipeline and produces the invalid-input result, so the
                // dados.UsuarioOid dereference below is never reached for null.
                var validacoes = dados is null
                                    ? new DadosInvalidosValidacao<CadastrarContaAReceberETLInput>().ObterResutadoInvalidoInputDados()
                                    : _ExecutarValidacoes(dados, dbContext);

                // UsuarioOid can be read with ! here because the first pipeline check requires it
                // to be present.
                var resultado = validacoes.DadosValidos
                                ? !dryRun
                                    ? _ContinuarAposValidacoes(dados.UsuarioOid!.Value, dados, dbContext)
                                    : new ResultadoOperacao<CadastrarContaAReceberETLOutput> { Resultado = null, Status = StatusOperacao.SUCESSO, Erro = null }
                                : new ResultadoOperacao<CadastrarContaAReceberETLOutput> { Resultado = null, Status = StatusOperacao.ERRO, 
                                    Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>{{"%mensagem", validacoes.Mensagem}}) } };

                // When dryRun is false, validation failures still reach the commit branch; nothing
                // was added to the context in that case, so the commit writes no new row.
                if (dryRun)
                {
                    // The branch, TPO and client queries do not use AsNoTracking, so their
                    // entities sit in the change tracker; clearing it keeps them out of later work
                    // on the same context after the rollback.
                    dbContext.ChangeTracker.Clear();
                    transactionContext.Rollback();
                }
                else
                {
                    transactionContext.Commit();
                }

                return resultado;
            }
            catch (Exception e)
            {
                // Only dry runs clear tracked entities here; a real run leaves whatever the
                // context tracked in place and relies on the rollback alone.
                if (dryRun)
                    dbContext.ChangeTracker.Clear();

                transactionContext.Rollback();

                // Converts any exception, including one raised by SingleOrDefault when a code
                // matches more than one row, into a ResultadoOperacao.
                return ObterResultadoOperacaoParaExcecao<CadastrarContaAReceberETLOutput>.Obter(e);
            }
        }

        /// <summary>
        /// Later checks dereference DataEmissao, ClienteOid, the branch and the TPO with !, and
        /// they are listed after the checks that reject those values as missing. Trimmed copies are
        /// checked, so " 123 " passes as "123".
        /// </summary>
        public ResultadoValidacao<CadastrarContaAReceberETLInput> _ExecutarValidacoes(CadastrarContaAReceberETLInput dados, EnterpriseDBContext dbContext)
        {
            var codigoFilial = dados.CodigoFilial?.Trim();
            var numeroDocumento = dados.NumeroDocumento?.Trim();
            var tpoHierarquiaMascara = dados.TpoHierarquiaMascara?.Trim();
            // The database time is fetched through a no-argument memoize wrapper, so it is read
            // only when the emission-date check runs. The branch, TPO and Moeda 1 parameter are
            // wrapped the same way because several checks call each of them.
            Func<DateTime> obterDataHoraBd = new MemoizeNoArguments<DateTime>(() => new ObterDataHoraBD().Executar(dbContext)).Memoize();
            Func<Filial?> obterFilial = new MemoizeNoArguments<Filial?>(() => _ObterFilial((codigoFilial, dbContext))).Memoize();
            Func<TPO?> obterTpo = new MemoizeNoArguments<TPO?>(() => _ObterTpo((tpoHierarquiaMascara, dbContext))).Memoize();
            Func<ResultadoOperacao<ObterParametroOutput>> obterParametroMoeda1 = new MemoizeNoArguments<ResultadoOperacao<ObterParametroOutput>>(() => _ObterParametroGeral((Enterprise.Utils.Parametros.NucleoComum.Geral.MOEDA1, dbContext))).Memoize();

            // ClienteOid, TipoDocumentoOid and LocalPortadorOid are nullable; "> 7" is false for
            // null under lifted comparison, so a missing value and a value of 7 or less fail the
            // same check. The date checks reject any value with a time part, so an emission at
            // 10:30 fails even if the day is valid.
            return new PipelineValidacoes<CadastrarContaAReceberETLInput>(dados)
                .Adicionar(_ => dados.UsuarioOid != null, "É obrigatório informar Oid do usuário no payload (UsuarioOid).")
                .Adicionar(_ => dados.ClienteOid > 7, "ClienteOid é obrigatório.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(codigoFilial), "Código da filial é obrigatório.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(numeroDocumento), "Número do documento é obrigatório.")
                .Adicionar(_ => numeroDocumento == null || numeroDocumento.Length <= TamanhoMaximoTextoItem, $"Número do documento deve possuir no máximo {TamanhoMaximoTextoItem} caracteres.")
                .Adicionar(_ => dados.DataEmissao is not null, "DataEmissao é obrigatória.")
                .Adicionar(_ => dados.DataEmissao is null || dados.DataEmissao.Value.TimeOfDay == TimeSpan.Zero, "DataEmissao deve estar no formato YYYY-MM-DD.")
                .Adicionar(_ => dados.DataVencimento is not null, "DataVencimento é obrigatória.")
                .Adicionar(_ => dados.DataVencimento is null || dados.DataVencimento.Value.TimeOfDay == TimeSpan.Zero, "DataVencimento deve estar no formato YYYY-MM-DD.")
                .Adicionar(_ => dados.ValorDocumento is not null, "ValorDocumento é obrigatório.")
                .Adicionar(_ => dados.ValorDocumento > decimal.Zero, "ValorDocumento deve ser maior que 0.")
                .Adicionar(_ => dados.ValorDocumento is null || _ValidarQuantidadeCasasDecimais(dados.ValorDocumento.Value, 2), "ValorDocumento deve possuir no máximo 2 casas decimais.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(tpoHierarquiaMascara), "TpoHierarquiaMascara é obrigatório.")
                .Adicionar(_ => dados.TipoDocumentoOid > 7, "TipoDocumentoOid é obrigatório.")
                .Adicionar(_ => dados.LocalPortadorOid > 7, "LocalPortadorOid é obrigatório.")
                .Adicionar(_ => string.IsNullOrWhiteSpace(dados.Historico) || dados.Historico.Length <= TamanhoMaximoTextoItem, $"Histórico deve possuir no máximo {TamanhoMaximoTextoItem} caracteres.")
                .Adicionar(_ => dados.DataEmissao!.Value.Date <= obterDataHoraBd().Date, "DataEmissao deve ser menor ou igual a data atual do Banco de Dados.")
                .Adicionar(_ => dados.DataVencimento!.Value.Date >= dados.DataEmissao!.Value.Date, "DataVencimento deve ser maior ou igual a DataEmissao.")
                .Adicionar(_ => _ObterCliente((dados.ClienteOid!.Value, dbContext)) is not null, _ => $"Cliente [{dados.ClienteOid}] não cadastrado.")
                .Adicionar(_ => obterFilial() is not null, _ => $"{"Filial"} [" + dados.CodigoFilial + "] não cadastrada.")
                .Adicionar(_ => !_NumeroDocumentoJaCadastrado(numeroDocumento!, obterFilial()!.Oid, dados.ClienteOid!.Value, dbContext), _ => $"{"Número do Documento"} [" + dados.NumeroDocumento + "] já cadastrado para a filial e cliente informados.")
                .Adicionar(_ => obterTpo() is not null, _ => $"{"Tpo"} [" + tpoHierarquiaMascara + "] não cadastrado.")
                .Adicionar(_ => tpoHierarquiaMascara!.StartsWith("2"), _ => $"{"Tpo"} [" + tpoHierarquiaMascara + "] deve pertencer ao grupo Vendas (iniciado com 2).")
                .Adicionar(_ => obterTpo()!.AceitaLancamento, _ => $"{"Tpo"} [" + tpoHierarquiaMascara + "] não aceita lançamento.")
                .Adicionar(_ => _ValidarTipoDocumentoCompromisso(dados.TipoDocumentoOid!.Value, dbContext), _ => $"Tipo de Documento [{dados.TipoDocumentoOid}] não cadastrado ou não é do tipo compromisso.")
                .Adicionar(_ => _ValidarLocalPortador(dados.LocalPortadorOid!.Value, dbContext), _ => $"Local portador [{dados.LocalPortadorOid}] não cadastrado. Dever ser informando um banco ou um caixa.")
                .Adicionar(_ => ValidarResultadoOperacao.Executar(obterParametroMoeda1()), _ => obterParametroMoeda1().Erro!.Mensagem)
                .Adicionar(_ => _ObterOidParametro(obterParametroMoeda1().Resultado?.Valor) > 7, "Parâmetro geral [Moeda 1] não configurado.")
                .Executar();
        }

        /// <summary>
        /// Assumes the pipeline passed: it trims without null checks and uses ! on the branch and
        /// TPO. Lookups go through the same fields used during validation.
        /// </summary>
        public ResultadoOperacao<CadastrarContaAReceberETLOutput> _ContinuarAposValidacoes(int oidUsuario, CadastrarContaAReceberETLInput dados, EnterpriseDBContext dbContext)
        {
            var codigoFilial = dados.CodigoFilial.Trim();
            var numeroDocumento = dados.NumeroDocumento.Trim();
            var tpoHierarquiaMascara = dados.TpoHierarquiaMascara.Trim();
            // A fresh database timestamp, separate from the one read during validation, becomes
            // both CriadoEm and AtualizadoEm.
            var dataHoraBancoDados = new ObterDataHoraBD().Executar(dbContext: dbContext);

            var filial = _ObterFilial((codigoFilial, dbContext))!;
            var tpo = _ObterTpo((tpoHierarquiaMascara, dbContext))!;
            // An unreadable Moeda 1 value would map to 7, but validation already rejected that
            // case. Moeda 2 is not validated; a missing value or any parsed value of 7 or less is
            // stored as 7 below.
            var moeda1Oid = _ObterOidParametro(_ObterParametroGeral((Enterprise.Utils.Parametros.NucleoComum.Geral.MOEDA1, dbContext)).Resultado?.Valor);
            var moeda2Oid = _ObterOidParametro(_ObterParametroGeral((Enterprise.Utils.Parametros.NucleoComum.Geral.MOEDA2, dbContext)).Resultado?.Valor);

            // FornecedorOid and EmitenteOid take the branch Oid and DestinatarioOid takes the
            // client, the same columns _NumeroDocumentoJaCadastrado compares. A second payload
            // with the same number, branch and client is therefore rejected. Emissao and Chegada
            // both take the emission date with the time part dropped.
            var contaAReceber = new ContaAReceber
            {
                Oid = new GerarOid().Executar<Item>(dbContext),
                EscopoOid = 7,
                CriadoPorOid = oidUsuario,
                AtualizadoPorOid = oidUsuario,
                Codigo = numeroDocumento,
                CriadoEm = dataHoraBancoDados,
                AtualizadoEm = dataHoraBancoDados,
                Observacao = dados.Historico ?? string.Empty,
                Nome = string.Empty,
                Excluido = false,
                ClienteOid = dados.ClienteOid!.Value,
                SituacaoOid = Oid.Categoria.SituacaoContasReceberPagar.EM_ABERTO,
                RepresentanteOid = 7,
                FornecedorOid = filial.Oid,
                FormaDePagarOid = 7,
                TipoOid = dados.TipoDocumentoOid!.Value,
                Moeda2Oid = moeda2Oid > 7 ? moeda2Oid : 7,
                Moeda1Oid = moeda1Oid,
                EnderecoOid = 7,
                DestinatarioOid = dados.ClienteOid.Value,
                EmitenteOid = filial.Oid,
                Serie = string.Empty,
                Formula = string.Empty,
                ValorNaMoeda2 = decimal.Zero,
                ValorNaMoeda1 = dados.ValorDocumento!.Value,
                Emissao = dados.DataEmissao!.Value.Date,
                Chegada = dados.DataEmissao.Value.Date,
                TpoOid = tpo.Oid,
                Direto = false,
                StatusEmissao = 0,
                CodigoBarra = string.Empty,
                NotaFiscalEletronica = string.Empty,
                ValorDeducao = decimal.Zero,
                FonteReceitaId = 0,
                BorderoReceberOid = 7,
                TipoDeCobrancaOid = TipoDeCobrancaCarteiraOid,
                ContaDeCobrancaOid = 7,
                TipoDeVencimentoOid = 7,
                DocumentoDeOrigemAReceberOid = 7,
                PortadorOid = dados.LocalPortadorOid!.Value,
                SituacaoProtesto = SituacaoProtesto.NaoProtestado,
                SituacaoPrevisao = SituacaoPrevisao.Confirmado,
                CreditoAcumulado = decimal.Zero,
                Vencimento = dados.DataVencimento!.Value.Date,
                Autorizado = false,
                CodigoInterno = string.Empty,
                NumeroCotacaoPedido = string.Empty,
                CotacaoDaMoeda2 = decimal.Zero
            };

            contaAReceber.PreservarCamposDeAuditoriaPreenchidos();

            // The write runs inside the transaction opened by Executar; the row becomes permanent
            // only when Executar commits.
            dbContext.Add(contaAReceber);
            dbContext.SaveChanges();

            // The output echoes the normalized input, not the generated Oid or other stored
            // fields.
            return new ResultadoOperacao<CadastrarContaAReceberETLOutput>()
            {
                Resultado = new CadastrarContaAReceberETLOutput
                {
                    ContaAReceber = _GerarOutput(dados)
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Returns a copy of the input record via with. Text fields are trimmed, dates are cut to
        /// their date part, and a null Historico becomes an empty string, matching what was stored.
        /// </summary>
        private CadastrarContaAReceberETLInput _GerarOutput(CadastrarContaAReceberETLInput dados)
        {
            return dados with
            {
                CodigoFilial = dados.CodigoFilial?.Trim(),
                NumeroDocumento = dados.NumeroDocumento?.Trim(),
                DataEmissao = dados.DataEmissao?.Date,
                DataVencimento = dados.DataVencimento?.Date,
                TpoHierarquiaMascara = dados.TpoHierarquiaMascara?.Trim(),
                Historico = dados.Historico ?? string.Empty
            };
        }

        /// <summary>
        /// Excluded rows and rows with another ClasseOid are ignored, so a number whose earlier
        /// record is marked Excluido can be registered again. The comparison uses the trimmed
        /// number, which is how Codigo is stored.
        /// </summary>
        private bool _NumeroDocumentoJaCadastrado(string numeroDocumento, int filialOid, int clienteOid, EnterpriseDBContext dbContext) => dbContext.ContasAReceber
                                                                                                                                          .AsNoTracking()
                                                                                                                                          .Any(x => x.Codigo == numeroDocumento
                                                                                                                                                 && x.FornecedorOid == filialOid
                                                                                                                                                 && x.DestinatarioOid == clienteOid
                                                                                                                                                 && x.ClasseOid == 153
                                                                                                                                                 && !x.Excluido);
        /// <summary>
        /// Passes only when the document type exists, is not excluded, and a Descendencias row
        /// links it as the lower category beneath the COMPROMISSO category.
        /// </summary>
        private bool _ValidarTipoDocumentoCompromisso(int tipoDocumentoOid, EnterpriseDBContext dbContext) => (from tipoDocumento in dbContext.TiposDocumentos.AsNoTracking()
                                                                                                               join descendencia in dbContext.Descendencias.AsNoTracking()
                                                                                                                 on tipoDocumento.Oid equals descendencia.OidCategoriaInferior
                                                                                                               where tipoDocumento.Oid == tipoDocumentoOid
                                                                                                                  && !tipoDocumento.Excluido
                                                                                                                  && descendencia.OidCategoriaSuperior == Oid.Categoria.TipoDocumento.COMPROMISSO
                                                                                                              select tipoDocumento.Oid).Any();

        /// <summary>
        /// Accepts a bank person of Tipo 1 or a cash register of type Caixa. Because of the ||
        /// short-circuit, the second query runs only when the first finds nothing. Both queries
        /// also require the Oid to be greater than 7.
        /// </summary>
        private bool _ValidarLocalPortador(int localPortadorOid, EnterpriseDBContext dbContext)
        {
            const double tipoBanco = 1d;
            const TipoDeCaixaBancaria tipoCaixa = TipoDeCaixaBancaria.Caixa;

            var portadorBancoExiste = dbContext.PessoasBancarias.AsNoTracking().Any(x => x.Oid == localPortadorOid && x.Oid > 7 && x.Tipo == tipoBanco);

            return portadorBancoExiste || dbContext.CaixaBancaria.AsNoTracking().Any(x => x.Oid == localPortadorOid && x.Oid > 7 && x.Tipo == tipoCaixa);
        }

        /// <summary>
        /// Parses a parameter value into an Oid: "42" gives 42, while null, empty or "abc" give 7.
        /// </summary>
        private int _ObterOidParametro(string? valor) => int.TryParse(valor, out var oidParametro) ? oidParametro : 7;

        /// <summary>
        /// Compares the value with itself rounded: 10.125 rounds to 10.12, differs, and fails.
        /// 10.10 or 10.100 round to an equal value and pass, since decimal equality ignores
        /// trailing zeros.
        /// </summary>
        private bool _ValidarQuantidadeCasasDecimais(decimal valor, int quantidadeCasasDecimais) => decimal.Round(valor, quantidadeCasasDecimais) == valor;

        /// <summary>
        /// Finds the person with the given Oid that has at least one classification whose Oid is 7
        /// or whose CategoriaOid is CLIENTE; SingleOrDefault returns null when none matches.
        /// </summary>
        private Func<(int cliendetOid, EnterpriseDBContext dbContext), Pessoa?> _ObterCliente = new MemoizeOneArgument<(int cliendetOid, EnterpriseDBContext dbContext), Pessoa?>(input => input.dbContext.Pessoas.Where(p => p.Oid == input.cliendetOid)
                                                                                                                                                                                                           .Where(p => p.Classificacoes != null && p.Classificacoes.Any(c => c.Oid == 7 || c.CategoriaOid == Enterprise.Oids.Oid.Classificacao.CLIENTE))
                                                                                                                                                             .SingleOrDefault()).Memoize();

        /// <summary>
        /// SingleOrDefault returns null for an unknown code and throws if the code matches more
        /// than one branch; Executar's catch turns that into an error result.
        /// </summary>
        private Func<(string codigoFilial, EnterpriseDBContext dbContext), Filial?> _ObterFilial = new MemoizeOneArgument<(string codigoFilial, EnterpriseDBContext dbContext), Filial?>(input => input.dbContext.Filiais.SingleOrDefault(x => x.CodigoFilial == input.codigoFilial)).Memoize();
        /// <summary>
        /// Same lookup shape as the branch, matching the trimmed hierarchy mask exactly.
        /// </summary>
        private Func<(string hierarquiaMascara, EnterpriseDBContext dbContext), TPO?> _ObterTpo = new MemoizeOneArgument<(string hierarquiaMascara, EnterpriseDBContext dbContext), TPO?>(input => input.dbContext.TPOs.SingleOrDefault(x => x.HierarquiaMascara == input.hierarquiaMascara)).Memoize();
        /// <summary>
        /// Reads a general parameter by internal name with OidItem fixed at 1. The whole result is
        /// returned so the pipeline can inspect its status and error message.
        /// </summary>
        private Func<(string nomeInterno, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>> _ObterParametroGeral = new MemoizeOneArgument<(string nomeInterno, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>>
            (input => new ObterParametros().Executar(new ObterParametroInput { NomeInterno = input.nomeInterno, OidItem = 1 }, input.dbContext, false)).Memoize();
    }
}
