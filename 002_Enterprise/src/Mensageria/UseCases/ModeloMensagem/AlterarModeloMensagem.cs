/*
 * Updates a message template's subject, text and active flag inside a transaction, and can copy
 * the same change to templates of the same event in the user's other authorized branches. Executar
 * opens the transaction and runs _ExecutarValidacoes. Only when every check passes does it run
 * _ContinuarAposValidacao, which edits the tracked entities and saves them with one SaveChanges.
 * Both steps look up the template through the same memoized function, using the same (id, context)
 * pair. A validation failure is still committed and returned as error E000A, while any exception
 * rolls back and becomes an error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Web;

namespace Enterprise.UseCases.Mensageria.ModeloMensagem
{
    public class AlterarModeloMensagem
    {
        /// <summary>
        /// Finds the template by id in the given context, yielding null when no row has that id;
        /// wrapped in MemoizeOneArgument keyed on the (id, context) tuple.
        /// </summary>
        private readonly Func<(int, EnterpriseDBContext), Models.ModeloMensagem> _ObterModeloMensagem =
            new MemoizeOneArgument<(int, EnterpriseDBContext), Models.ModeloMensagem>((input) =>
                input.Item2.ModelosMensagens.SingleOrDefault(m => m.Id == input.Item1)).Memoize();

        public ResultadoOperacao<List<AlterarModeloMensagemOutput>> Executar(int id, AlterarModeloMensagemInput dados, UsuarioLogado usuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // Begun before validation so the reads and the later SaveChanges sit in one
                // transaction that the catch block can roll back.
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacao = _ExecutarValidacoes(id, dados, usuario, dbContext);

                ResultadoOperacao<List<AlterarModeloMensagemOutput>> resultado;

                // On failure the pipeline's message fills the %mensagem placeholder of the E000A
                // text; nothing has been modified or saved at this point.
                if (resultadoValidacao.DadosValidos)
                    resultado = _ContinuarAposValidacao(id, dados, dbContext, usuario);
                else
                    resultado = new()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                            {
                                { "%mensagem", resultadoValidacao.Mensagem }
                            })
                        }
                    };

                transactionContext.Commit();

                return resultado;
            }
            catch (Exception e)
            {
                transactionContext.Rollback();

                // Exceptions from validation, lookup or saving are not rethrown; they are mapped
                // to an error result after the rollback.
                return ObterResultadoOperacaoParaExcecao<List<AlterarModeloMensagemOutput>>.Obter(e);
            }
        }

        /// <summary>
        /// Lookups run before the checks and tolerate nulls through ?. so that a null input or
        /// unknown id reaches the pipeline and is reported there instead of throwing.
        /// </summary>
        public ResultadoValidacao<AlterarModeloMensagemInput> _ExecutarValidacoes(
            int id,
            AlterarModeloMensagemInput dados,
            UsuarioLogado usuario,
            EnterpriseDBContext dbContext)
        {
            var modelo = _ObterModeloMensagem((id, dbContext));

            var eventoMensageria = _ObterEventoDoModelo(modelo, dbContext);

            var nomeEvento = eventoMensageria?.NomeInterno;

            // With no event, nomeEvento is null and goes to the lookup as is, and the masks taken
            // from modeloEvento are then null as well.
            var modeloEvento = ModeloMensagemUtils.ObterModeloEventoPorNomeInterno(nomeEvento);

            var mascaraInvalidaAssunto = ModeloMensagemUtils.ObterMascaraInvalida(dados?.Assunto,
                modeloEvento?.Mascaras);

            var mascaraInvalidaTexto = ModeloMensagemUtils.ObterMascaraInvalida(dados?.Texto, modeloEvento?.Mascaras);

            // The check lambdas ignore their argument and test the values captured above; a
            // non-null invalid mask is reported as not found for the event.
            return new PipelineValidacoes<AlterarModeloMensagemInput>(dados)
                .Adicionar(it => usuario?.OidUsuario > 0,
                    it => "Não foi possível obter o OidUsuario através do Token.")
                .Adicionar(it => dados != null, it => "Contrato de dados não foi respeitado. Preencha todos os campos obrigatórios e respeitando os seus respectivos tipos.")
                .Adicionar(it => modelo != null, it => $"ID [{id}] não cadastrado.")
                .Adicionar(it => ModeloMensagemUtils.CodigoFilialAutorizada(modelo?.codigoFilial, usuario),
                    it =>
                        $"Usuário não tem autorização na filial [{modelo?.codigoFilial}] em que esse modelo está cadastrado.")
                .Adicionar(it => !string.IsNullOrWhiteSpace(dados?.Assunto), it => "Assunto é obrigatório.")
                .Adicionar(it => !string.IsNullOrWhiteSpace(dados?.Texto), it => "Texto é obrigatório.")
                .Adicionar(it => dados?.Ativo != null, it => "Ativo é obrigatório.")
                .Adicionar(it => dados?.ReplicarAlteracaoDemaisFiliais != null,
                    it => "ReplicarAlteracaoDemaisFiliais é obrigatório.")
                .Adicionar(it => mascaraInvalidaAssunto == null,
                    it => $"Máscara [{mascaraInvalidaAssunto}] para o Evento [{nomeEvento}] não encontrada.")
                .Adicionar(it => mascaraInvalidaTexto == null,
                    it => $"Máscara [{mascaraInvalidaTexto}] para o Evento [{nomeEvento}] não encontrada.")
                .Executar();
        }

        private ResultadoOperacao<List<AlterarModeloMensagemOutput>> _ContinuarAposValidacao(int id,
            AlterarModeloMensagemInput dados, EnterpriseDBContext dbContext, UsuarioLogado usuario)
        {
            // The timestamp is read once so that every template updated in this call gets the same
            // DataAtualizacao.
            var dataHoraBD = new ObterDataHoraBD().Executar(dbContext);

            var modeloBase = _ObterModeloMensagem((id, dbContext));

            var eventoMensageria = _ObterEventoDoModelo(modeloBase, dbContext);

            if (eventoMensageria != null)
                modeloBase.IdEvento = eventoMensageria.Id;

            var modelosPersistidos = new List<Models.ModeloMensagem>();

            _AplicarAlteracao(modeloBase, dados, dataHoraBD);

            modelosPersistidos.Add(modeloBase);

            // Validation already rejected a null ReplicarAlteracaoDemaisFiliais, so the ! operator
            // matches that rule.
            if (dados.ReplicarAlteracaoDemaisFiliais!.Value)
            {
                // The template's own branch is excluded case-insensitively; for authorized
                // branches "A", "B", "C" and a template in "b", replication targets "A" and "C".
                var codigosFiliaisAutorizadas = ModeloMensagemUtils.ObterCodigosFiliaisAutorizadas(usuario)
                    .Where(codigoFilial =>
                        !string.Equals(codigoFilial, modeloBase.codigoFilial, StringComparison.OrdinalIgnoreCase))
                    .ToList();

                // When no other branch is authorized, only the base template is changed.
                if (codigosFiliaisAutorizadas.Count > 0)
                {
                    var idEvento = modeloBase.IdEvento;

                    // Only templates with the same event as the base qualify; when the base has no
                    // IdEvento, the idEvento != null term makes this query return nothing.
                    var modelosSemelhantesAutorizados = dbContext.ModelosMensagens
                        .Where(m => codigosFiliaisAutorizadas.Contains(m.codigoFilial))
                        .Where(m => idEvento != null && m.IdEvento != null && m.IdEvento == idEvento.Value)
                        .ToList();

                    foreach (var modeloSemelhanteAutorizado in modelosSemelhantesAutorizados)
                    {
                        if (eventoMensageria != null)
                            modeloSemelhanteAutorizado.IdEvento = eventoMensageria.Id;

                        _AplicarAlteracao(modeloSemelhanteAutorizado, dados, dataHoraBD);

                        modelosPersistidos.Add(modeloSemelhanteAutorizado);
                    }
                }
            }

            dbContext.SaveChanges();

            // DistinctBy on Id keeps each edited template once in the result, with the base
            // template first.
            return new()
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = modelosPersistidos
                    .DistinctBy(m => m.Id)
                    .Select(_Converter)
                    .ToList(),
                Erro = null
            };
        }

        /// <summary>
        /// Ativo was required non-null by validation before this is reached; only these four fields
        /// change, and owner and creation date are kept.
        /// </summary>
        private static void _AplicarAlteracao(Models.ModeloMensagem modelo, AlterarModeloMensagemInput dados,
            DateTime dataHoraBD)
        {
            modelo.Assunto = dados.Assunto;

            modelo.TextoMensagem = dados.Texto;

            modelo.Ativo = dados.Ativo!.Value;

            modelo.DataAtualizacao = dataHoraBD;
        }

        /// <summary>
        /// Returns null for a missing template or one without IdEvento; otherwise returns the
        /// matching event, or null if no event has that id.
        /// </summary>
        private static Models.EventoMensageria? _ObterEventoDoModelo(Models.ModeloMensagem modelo, EnterpriseDBContext dbContext)
        {
            if (modelo == null)
                return null;

            return modelo.IdEvento.HasValue
                ? dbContext.EventosMensagerias.SingleOrDefault(e => e.Id == modelo.IdEvento!.Value)
                : null;
        }

        /// <summary>
        /// A template with no IdEvento is reported with IDEvento 0.
        /// </summary>
        private static AlterarModeloMensagemOutput _Converter(Models.ModeloMensagem modelo)
        {
            return new AlterarModeloMensagemOutput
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
    }
}
