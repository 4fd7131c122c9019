/*
 * Registers a message template for an event at one branch code and, on request, copies it to the
 * other branch codes the user is authorized for. Executar opens a transaction and runs
 * _ExecutarValidacoes. Only if the data pass does it call _ContinuarAposValidacao, which reloads
 * the event, builds the target branch list, skips branches that already hold a template for that
 * event and saves the rest in one batch. A failed validation yields error E000A carrying the
 * pipeline's message. An exception rolls back and is mapped to an error result.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Enterprise.Web;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria.ModeloMensagem
{
    public class CadastrarModeloMensagem
    {
        public ResultadoOperacao<List<CadastrarModeloMensagemOutput>> Executar(CadastrarModeloMensagemInput dados, UsuarioLogado usuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction is opened before validation, so the duplicate and branch reads
                // and the later inserts share one transaction scope.
                transactionContext.BeginTransaction(dbContext);

                ResultadoValidacao<CadastrarModeloMensagemInput> resultadoValidacao = _ExecutarValidacoes(dados, usuario, dbContext);

                // On the invalid path Resultado is null, not an empty list, so callers must check
                // Status before reading it.
                ResultadoOperacao<List<CadastrarModeloMensagemOutput>> resultado = resultadoValidacao.DadosValidos ?
                    _ContinuarAposValidacao(dados, usuario, dbContext) :
                    new ResultadoOperacao<List<CadastrarModeloMensagemOutput>>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
                        },
                    };


                // Commit runs on both the valid and the invalid path; on the invalid path this
                // method adds nothing to the context.
                transactionContext.Commit();
                return resultado;
            }
            catch (Exception erro)
            {
                transactionContext.Rollback();
                // The exception is mapped to the same result type instead of being rethrown, so
                // callers get a ResultadoOperacao rather than an exception.
                return ObterResultadoOperacaoParaExcecao<List<CadastrarModeloMensagemOutput>>.Obter(erro);
            }
        }

        public ResultadoValidacao<CadastrarModeloMensagemInput> _ExecutarValidacoes(CadastrarModeloMensagemInput dados, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            // These lookups run before the pipeline is built, even when dados is null, which is
            // why each uses null-conditional access and passes nulls along when the event or its
            // template is missing.
            var evento = ModeloMensagemUtils.ObterEventoPorId(dados?.IDEvento, dbContext);
            var modeloDoEvento = ModeloMensagemUtils.ObterModeloEventoPorNomeInterno(evento?.NomeInterno);
            var mascaraInvalidaAssunto = ModeloMensagemUtils.ObterMascaraInvalida(dados?.Assunto, modeloDoEvento?.Mascaras);
            var mascaraInvalidaTexto = ModeloMensagemUtils.ObterMascaraInvalida(dados?.Texto, modeloDoEvento?.Mascaras);
            var modeloJaCadastrado = _ModeloMensagemJaCadastrado(dados?.CodigoFilial, dados?.IDEvento, dbContext);

            // Messages are lambdas, so their text is only built when needed. The length rule
            // demands exactly two characters: "SP" passes, while "S" or "SPX" fails.
            return new PipelineValidacoes<CadastrarModeloMensagemInput>(dados)
                .Adicionar(_ => usuario?.OidUsuario > 0, _ => "Não foi possível obter o OidUsuario através do Token.")
                .Adicionar(_ => dados != null, _ => "Contrato de dados não foi respeitado. Preencha todos os campos obrigatórios e respeitando os seus respectivos tipos.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados?.CodigoFilial), _ => $"CodigoFilial [{dados?.CodigoFilial}] não cadastrado.")
                .Adicionar(_ => dados?.CodigoFilial?.Length == 2, _ => $"Código de filial [{dados?.CodigoFilial}] inválido.")
                .Adicionar(_ => _CodigoFilialExiste(dados?.CodigoFilial, dbContext), _ => $"CodigoFilial [{dados?.CodigoFilial}] não cadastrado.")
                .Adicionar(_ => ModeloMensagemUtils.CodigoFilialAutorizada(dados?.CodigoFilial, usuario), _ => $"CodigoFilial [{dados?.CodigoFilial}] não autorizado para o usuário.")
                .Adicionar(_ => dados != null, _ => $"IDEvento [{dados?.IDEvento}] não cadastrado.")
                .Adicionar(_ => evento != null, _ => $"IDEvento [{dados?.IDEvento}] não cadastrado.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados?.Assunto), _ => "Assunto é obrigatório.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados?.Texto), _ => "Texto é obrigatório.")
                .Adicionar(_ => dados?.Ativo != null, _ => "Ativo é obrigatório.")
                .Adicionar(_ => dados?.ReplicarCadastroDemaisFiliais != null, _ => "ReplicarCadastroDemaisFiliais é obrigatório.")
                .Adicionar(_ => !modeloJaCadastrado, _ => $"Modelo de mensagem já cadastrado para o IDEvento [{dados?.IDEvento}] e CodigoFilial [{dados?.CodigoFilial}].")
                .Adicionar(_ => mascaraInvalidaAssunto == null, _ => $"Máscara [{mascaraInvalidaAssunto}] para o Evento [{evento?.NomeInterno}] não encontrada.")
                .Adicionar(_ => mascaraInvalidaTexto == null, _ => $"Máscara [{mascaraInvalidaTexto}] para o Evento [{evento?.NomeInterno}] não encontrada.")
                .Executar();
        }

        private ResultadoOperacao<List<CadastrarModeloMensagemOutput>> _ContinuarAposValidacao(CadastrarModeloMensagemInput dados, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            // The event is read again here because validation only proved it exists; its Id is
            // what the new rows and the duplicate query use.
            var evento = ModeloMensagemUtils.ObterEventoPorId(dados.IDEvento, dbContext);

            // One database timestamp is taken once and used as both creation and update time of
            // every row created in this call.
            var dataHoraBD = new ObterDataHoraBD().Executar(dbContext);

            // The .Value calls on nullable inputs here and below rely on validation having
            // rejected null Ativo, null ReplicarCadastroDemaisFiliais and a missing or
            // non-positive OidUsuario.
            var codigosFiliais = _ObterCodigosFiliaisParaCadastro(dados.CodigoFilial, dados.ReplicarCadastroDemaisFiliais.Value, usuario);

            // Finds which target branches already have a template for this event, collected into a
            // case-insensitive set so the filter below ignores letter case.
            var codigosFiliaisExistentes = dbContext.ModelosMensagens
                .Where(m => codigosFiliais.Contains(m.codigoFilial) && m.IdEvento != null && m.IdEvento == evento.Id)
                .Select(m => m.codigoFilial)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Branches already holding a template are skipped silently instead of failing the
            // whole request, so replication only fills the gaps.
            var modelos = codigosFiliais
                .Where(codigoFilial => !codigosFiliaisExistentes.Contains(codigoFilial))
                .Select(codigoFilial =>
                    new Enterprise.Models.ModeloMensagem
                    {
                        OidUsuario = usuario.OidUsuario.Value,
                        DataCriacao = dataHoraBD,
                        DataAtualizacao = dataHoraBD,
                        codigoFilial = codigoFilial,
                        IdEvento = evento.Id,
                        Assunto = dados.Assunto,
                        TextoMensagem = dados.Texto,
                        Ativo = dados.Ativo.Value
                    })
                .ToList();

            // When every target branch already has a template, nothing is saved and the call still
            // succeeds with an empty list.
            if (modelos.Count > 0)
            {
                dbContext.ModelosMensagens.AddRange(modelos);
                dbContext.SaveChanges();
            }

            // Conversion happens after SaveChanges, so each output's Id reflects what the save set
            // on the entity.
            return new ResultadoOperacao<List<CadastrarModeloMensagemOutput>>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = modelos.Select(_Converter).ToList(),
                Erro = null
            };
        }

        /// <summary>
        /// Copies an entity into the response shape; a null IdEvento becomes 0 through
        /// GetValueOrDefault.
        /// </summary>
        private static CadastrarModeloMensagemOutput _Converter(Enterprise.Models.ModeloMensagem modelo)
        {
            return new CadastrarModeloMensagemOutput
            {
                Id = modelo.Id,
                OidUsuario = modelo.OidUsuario,
                DataCriacao = modelo.DataCriacao,
                DataAtualizacao = modelo.DataAtualizacao,
                CodigoFilial = modelo.codigoFilial,
                IDEvento = modelo.IdEvento.GetValueOrDefault(),
                Assunto = modelo.Assunto,
                Texto = modelo.TextoMensagem,
                Ativo = modelo.Ativo
            };
        }

        /// <summary>
        /// The blank check short-circuits, so no query is sent for a null or whitespace code and
        /// the result is false.
        /// </summary>
        private static bool _CodigoFilialExiste(string codigoFilial, EnterpriseDBContext dbContext)
        {
            return !string.IsNullOrWhiteSpace(codigoFilial) &&
                   dbContext.Filiais.AsNoTracking().Any(f => f.CodigoFilial == codigoFilial);
        }

        /// <summary>
        /// Returns false without querying when the code is blank or the event id is null or not
        /// positive, e.g. a null idEvento becomes 0 and fails the &gt; 0 test, leaving those cases
        /// to the other rules.
        /// </summary>
        private static bool _ModeloMensagemJaCadastrado(string codigoFilial, int? idEvento, EnterpriseDBContext dbContext)
        {
            return !string.IsNullOrWhiteSpace(codigoFilial) &&
                   (idEvento ?? 0) > 0 &&
                   dbContext.ModelosMensagens.Any(m =>
                       m.codigoFilial == codigoFilial &&
                       m.IdEvento != null &&
                       m.IdEvento == idEvento.Value);
        }

        /// <summary>
        /// Example: requested "SP" with replication and authorized codes "sp", "RJ", "MG" gives
        /// "SP", "RJ", "MG". The requested code stays first with its own casing, and without
        /// replication the list holds only that code.
        /// </summary>
        private static List<string> _ObterCodigosFiliaisParaCadastro(string codigoFilial, bool replicarCadastroDemaisFiliais, UsuarioLogado usuario)
        {
            var codigosFiliais = new List<string> { codigoFilial };

            if (!replicarCadastroDemaisFiliais)
            {
                return codigosFiliais;
            }

            codigosFiliais.AddRange(
                ModeloMensagemUtils.ObterCodigosFiliaisAutorizadas(usuario)
                    .Where(codigoAutorizado => !string.Equals(codigoAutorizado, codigoFilial, StringComparison.OrdinalIgnoreCase)));

            // Distinct removes case-insensitive repeats among the authorized codes themselves,
            // keeping the first occurrence.
            return codigosFiliais
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
