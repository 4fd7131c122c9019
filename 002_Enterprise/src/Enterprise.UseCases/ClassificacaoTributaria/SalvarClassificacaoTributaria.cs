/*
 * Validates a tax classification and then inserts or updates it inside one transaction. Executar
 * opens the transaction and runs the validation pipeline. Only when the pipeline passes does it
 * call _ContinuarAposValidacoes, which copies and truncates the input onto the entity, saves it,
 * writes an operation log entry and builds the output. Validation failures and SQL errors come
 * back as E000A results and are still committed. Any other exception skips the commit and is
 * turned into a result by ObterResultadoOperacaoParaExcecao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Microsoft.Data.SqlClient;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Validacoes;
using Enterprise.Utils;
using static Enterprise.Utils.Constantes;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Erros;

namespace Enterprise.UseCases.ClassificacaoTributaria
{
    public class SalvarClassificacaoTributaria
    {
        public ResultadoOperacao<SalvarClassificacaoTributariaOutput> Executar(SalvarClassificacaoTributariaInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // A null input becomes an empty one, so validation reports the missing operation
                // instead of throwing a null reference.
                input = input ?? new SalvarClassificacaoTributariaInput();
                // The transaction starts before validation, so the existence lookups run inside
                // it.
                transactionContext.BeginTransaction(dbContext);
                var validacao = _ExecutarValidacoes(input, dbContext);
                // On failure, the pipeline's message replaces %mensagem in the E000A text.
                var resultado =
                    validacao.DadosValidos
                    ? _ContinuarAposValidacoes(input, dbContext, transactionContext)
                    : new ResultadoOperacao<SalvarClassificacaoTributariaOutput> { Resultado = null, Status = StatusOperacao.ERRO, Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacao.Mensagem } }) } };
                // Commit is reached on every path that returns normally, including validation
                // failure and a caught SqlException.
                transactionContext.Commit();
                return resultado;
            }
            catch (Exception ex)
            {
                // This also catches the exception thrown when the log write fails, so in that case
                // Commit is never called.
                return ObterResultadoOperacaoParaExcecao<SalvarClassificacaoTributariaOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// The inclusion/alteration flag is read before the pipeline is built. The existence rule
        /// therefore flips: INCLUSAO requires that no row has the code, and any other operation
        /// requires that a row does. For example, code "000001" under INCLUSAO passes only if no
        /// matching row exists, and "12345" fails the length rule because it has just five
        /// characters after trimming.
        /// </summary>
        public ResultadoValidacao<SalvarClassificacaoTributariaInput> _ExecutarValidacoes(SalvarClassificacaoTributariaInput input, EnterpriseDBContext dbContext)
        {
            var operacaoInclusao = input.Operacao == Operacao.INCLUSAO;
            var pipeline = new PipelineValidacoes<SalvarClassificacaoTributariaInput>(input)
                .Adicionar(r => r.Operacao != null, "Informe a operação")
                .Adicionar(r => (r.Codigo ?? "").Trim().Length > 5, $"Informe o código da classificação tributária com todos os caracteres (6 dígitos)")
                .Adicionar(r => operacaoInclusao || _ObterRegistroClassificacaoTributaria(r.Codigo, dbContext) != null, $"Código para Classificação Tributária não cadastrado [{input.Codigo}]")
                .Adicionar(r => !operacaoInclusao || _ObterRegistroClassificacaoTributaria(r.Codigo, dbContext) == null, $"Código para Classificação Tributária já cadastrado")
                .Adicionar(r => (r.CodigoSituacaoTributaria ?? "").Length > 0, $"Informe o CST")
                .Adicionar(r => _ObterCST(r.CodigoSituacaoTributaria, dbContext) != null, $"Código para CST não cadastrado")
                .Adicionar(r => (r.Nome ?? "").Trim().Length > 0, $"Informe um nome para a classificação tributária")
                .Adicionar(r => r.UsuarioOid > 0, "Informe o usuário da alteração")
            ;
            return pipeline.Executar();
        }

        /// <summary>
        /// Any operation other than INCLUSAO is treated as an alteration.
        /// </summary>
        private ResultadoOperacao<SalvarClassificacaoTributariaOutput> _ContinuarAposValidacoes(SalvarClassificacaoTributariaInput input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var alterando = input.Operacao != Operacao.INCLUSAO;
            // The lookup uses the untruncated input code. SingleOrDefault throws if more than one
            // row matches.
            var registro = alterando ? dbContext.ClassificacoesTributarias.Where(x => x.Codigo == input.Codigo).SingleOrDefault() : new Enterprise.Models.ClassificacaoTributaria();
            // Only the first six characters are stored, so "0000012" becomes "000001".
            registro.Codigo = input.Codigo.Length > 6 ? input.Codigo.Substring(0, 6) : input.Codigo;
            registro.CodigoSituacaoTributaria = input.CodigoSituacaoTributaria;
            // Null or empty becomes "", and anything longer is cut to the first 8000 characters;
            // Nome below is capped the same way at 254.
            registro.Descricao = (!string.IsNullOrEmpty(input.Descricao) ? (input.Descricao?.Length > 8000 ? input.Descricao.Substring(0, 8000) : input.Descricao) : "");
            registro.Nome = (!string.IsNullOrEmpty(input.Nome) ? (input.Nome?.Length > 254 ? input.Nome.Substring(0, 254) : input.Nome) : "");
            registro.IndicadorDeRedutorBC = input.IndicadorDeRedutorBC;
            registro.IndicadorDeGTribRegular = input.IndicadorDeGTribRegular;
            registro.IndicadorDeCredPres = input.IndicadorDeCredPres;
            registro.IndicadorDeMono = input.IndicadorDeMono;
            registro.IndicadorDeMonoReten = input.IndicadorDeMonoReten;
            registro.IndicadorDeMonoRet = input.IndicadorDeMonoRet;
            registro.IndicadorDeMonoDif = input.IndicadorDeMonoDif;
            registro.IndicadorDeEstornoCredito = input.IndicadorDeEstornoCredito;
            registro.AtualizadoPor = input.UsuarioOid;
            // This is local server time, not UTC.
            registro.AtualizadoEm = DateTime.Now;
            try
            {
                // The returned entity feeds both the log entry and the output.
                var itemSalvo = dbContext.SaveOrUpdateEntity(registro);
                var resultadoLog = new GravarLogOperacao().Executar(_GerarDadosLog(itemSalvo, alterando), dbContext, transactionContext);
                // A failed log write throws a plain Exception. The SqlException handler below does
                // not catch it, so it propagates to Executar.
                if (resultadoLog.Status != StatusOperacao.SUCESSO)
                {
                    throw new Exception("Erro ao gravar log de operação " + resultadoLog.Erro.Mensagem);
                }
                var resposta = new ResultadoOperacao<SalvarClassificacaoTributariaOutput>();
                // Null indicators are reported as false. AtualizadoPorNome is null when no user
                // has that Oid.
                resposta.Resultado = new SalvarClassificacaoTributariaOutput
                {
                    CodigoClassificacaoTributaria = itemSalvo.Codigo,
                    CodigoSituacaoTributaria = itemSalvo.CodigoSituacaoTributaria,
                    Descricao = itemSalvo.Descricao?.Length > 8000 ? itemSalvo.Descricao.Substring(0, 8000) : itemSalvo.Descricao,
                    Nome = itemSalvo.Nome?.Length > 254 ? itemSalvo.Nome.Substring(0, 254) : itemSalvo.Nome,
                    IndicadorDeRedutorBC = itemSalvo.IndicadorDeRedutorBC ?? false,
                    IndicadorDeGTribRegular = itemSalvo.IndicadorDeGTribRegular ?? false,
                    IndicadorDeCredPres = itemSalvo.IndicadorDeCredPres ?? false,
                    IndicadorDeMono = itemSalvo.IndicadorDeMono ?? false,
                    IndicadorDeMonoReten = itemSalvo.IndicadorDeMonoReten ?? false,
                    IndicadorDeMonoRet = itemSalvo.IndicadorDeMonoRet ?? false,
                    IndicadorDeMonoDif = itemSalvo.IndicadorDeMonoDif ?? false,
                    IndicadorDeEstornoCredito = itemSalvo.IndicadorDeEstornoCredito ?? false,
                    AtualizadoEm = itemSalvo.AtualizadoEm,
                    AtualizadoPorOid = itemSalvo.AtualizadoPor,
                    AtualizadoPorNome = dbContext.Usuarios.Where(u => u.Oid == itemSalvo.AtualizadoPor).Select(u => u.Nome).FirstOrDefault()
                };
                resposta.Erro = null;
                resposta.Status = StatusOperacao.SUCESSO;
                return resposta;
            }
            catch (SqlException sqlEx)
            {
                // This covers SQL errors from the save and from the user-name lookup, returning an
                // E000A result.
                var resposta = new ResultadoOperacao<SalvarClassificacaoTributariaOutput>
                {
                    Resultado = null,
                    Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "Erro salvando registro %mensagem", sqlEx.Message } }) },
                    Status = StatusOperacao.ERRO
                };
                return resposta;
            }
        }

        /// <summary>
        /// HistoricoAlteracao holds the entity serialized to JSON, cut to 254 characters, so long
        /// records are logged only partially.
        /// </summary>
        private GravarLogOperacaoInput _GerarDadosLog(Enterprise.Models.ClassificacaoTributaria registro, bool alterando)
        {
            var tipo = alterando ? "Alterado" : "Incluído";
            var registroSerializado = JsonConvert.SerializeObject(registro);
            return new GravarLogOperacaoInput
            {
                Tipo = alterando ? Operacao.ATUALIZACAO : Operacao.INCLUSAO,
                Historico = $"Salvar - {tipo} Registro CBSIBS_CLASSTRIB [{registro.Codigo}].",
                HistoricoAlteracao = registroSerializado.Length > 254 ? registroSerializado.Substring(0, 254) : registroSerializado,
                Filial = string.Empty,
                Opcao = alterando ? "Alíquotas - CBSIBS - Alteração" : "Alíquotas - CBSIBS - Inclusão",
                Arquivo = "S_CLASSTRIB",
                UsuarioOid = registro.AtualizadoPor,
                Sistema = Enterprise.Utils.Constantes.LogOperacao.Sistema.ENTERPRISE_API
            };
        }

        /// <summary>
        /// A null or empty code returns null without querying. Otherwise the code is matched
        /// exactly, with no trimming, and SingleOrDefault throws on duplicate rows.
        /// </summary>
        private Func<string, EnterpriseDBContext, SituacaoTributaria> _ObterCST = new Memoize<string, EnterpriseDBContext, SituacaoTributaria>((codigo, dbContext) =>
        {
            if ((codigo ?? "").Length <= 0)
            {
                return null;
            }
            var registro = dbContext.SituacoesTributarias.Where(x => x.Codigo == codigo).SingleOrDefault();
            return registro;
        }).Memoize();

        /// <summary>
        /// Codes of five characters or fewer return null without querying, mirroring the
        /// validation's length rule. The length here is measured without trimming, unlike the
        /// validation rule.
        /// </summary>
        private Func<string, EnterpriseDBContext, Enterprise.Models.ClassificacaoTributaria> _ObterRegistroClassificacaoTributaria = new Memoize<string, EnterpriseDBContext, Enterprise.Models.ClassificacaoTributaria>((codigo, dbContext) =>
        {
            if ((codigo ?? "").Length <= 5)
            {
                return null;
            }
            var registro = dbContext.ClassificacoesTributarias.Where(x => x.Codigo == codigo).SingleOrDefault();
            return registro;
        }).Memoize();
    }
}
