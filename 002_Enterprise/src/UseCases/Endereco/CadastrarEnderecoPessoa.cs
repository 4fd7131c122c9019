/*
 * Registers a new address for a person inside one transaction. Executar opens the transaction and
 * runs _ExecutarValidacoes, and calls _ContinuarAposValidacoes only when every check passes. That
 * method saves the address, its latitude and longitude aditivos, its category classificações and
 * an operation log. A rejected request still commits, but only reads have happened by then, and
 * the caller gets an E000A error carrying the pipeline's message. Any exception rolls the
 * transaction back and is turned into an error result, so callers get a ResultadoOperacao rather
 * than an exception.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Endereco.Contratos;
using Enterprise.UseCases.Endereco.Helpers;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

using static Enterprise.UseCases.Endereco.Conversores.ConversorEnderecoOutput;

namespace Enterprise.UseCases.Endereco
{
    public class CadastrarEnderecoPessoa : ICadastrarEnderecoPessoa
    {
        public ResultadoOperacao<EnderecoOutput> Executar(
            CadastrarEnderecoPessoaInput dados, 
            int oidPessoa, 
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var resultado = _ExecutarValidacoes(dados, oidPessoa, dbContext);

                ResultadoOperacao<EnderecoOutput> retorno;
                
                if (resultado.DadosValidos)
                    retorno = _ContinuarAposValidacoes(dados, oidPessoa, dbContext, transactionContext);
                else
                    retorno = new()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", resultado.Mensagem } })
                        }
                    };

                transactionContext.Commit();

                return retorno;
            }
            catch (Exception e)
            {
                // Rollback undoes whatever was saved through dbContext in this transaction before
                // the exception is mapped to a result.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<EnderecoOutput>.Obter(e);
            }
        }

        public ResultadoValidacao<CadastrarEnderecoPessoaInput> _ExecutarValidacoes(
            CadastrarEnderecoPessoaInput dados, 
            int oidPessoa, 
            EnterpriseDBContext dbContext)
        {
            // Allowed address categories are loaded once here and reused by every per-category
            // rule added below, so there is no query per category.
            var categoriasPermitidasEndereco = dbContext.Categorias
                .Where(x => x.CategoriaPaiOid == Oid.Categoria.ENDERECO)
                .ToList();

            // The bairro rule applies only when the pre-registered-bairros parameter reads "S"; a
            // null value counts as "N", and then the rule passes. When it is active, the bairro is
            // upper-cased before matching, so "Centro" must exist as a BAIRRO child category named
            // "CENTRO". A null Bairro would throw in ToUpper, and Executar's catch turns that into
            // an error result.
            Func<bool> ValidarBairroJaCadastrado =
                () => ((_BuscarParametroUsarBairrosPreCadastrados(dbContext)).Resultado.Valor ?? "N") == "S"
                    ? dbContext.Categorias
                        .Where(c => c.CategoriaPaiOid == Oid.Categoria.BAIRRO && c.Nome == dados.Bairro.ToUpper())
                        .FirstOrDefault() != null
                    : true;

            // Each rule pairs a predicate with the message for its failure. The predicates are
            // lambdas, so their queries run only when pipeline.Executar evaluates them, and
            // oidPessoa > 0 short-circuits the Pessoas query for non-positive oids.
            PipelineValidacoes<CadastrarEnderecoPessoaInput> pipeline =
                new PipelineValidacoes<CadastrarEnderecoPessoaInput>(dados)
                        .Adicionar(_ => dados.UsuarioOid > 0, "Não foi possível obter o OidUsuario através do Token.")
                        .Adicionar(_ => oidPessoa > 0 && dbContext.Pessoas.Any(p => p.Oid == oidPessoa), "Pessoa de oid " + oidPessoa + " não encontrada")
                        .Adicionar(_ => dbContext.Cidades.Any(c => c.Oid == dados.CidadeOid), "Cidade não encontrada para o Oid de Cidade informado [" + dados.CidadeOid + "].")
                        .Adicionar(_ => ValidarBairroJaCadastrado(), "O 'Bairro' informado (" + dados.Bairro + ") não foi encontrado no registro de bairros pré-cadastrados [parâmetro 'Utilizar no Orçamento bairros pré-cadastrados' ativado].");

            // One rule per submitted category. foreach gives each lambda its own cat, so category
            // 12 is checked as 12 even though the predicates run later. An empty list adds no
            // rules.
            foreach (var cat in dados.CategoriasOids)
                pipeline.Adicionar(_ => categoriasPermitidasEndereco.Any(x => x.Oid == cat), "Categoria [" + cat + "] não é permitida para Endereços.");

            return pipeline.Executar();
        }

        public ResultadoOperacao<EnderecoOutput> _ContinuarAposValidacoes(
            CadastrarEnderecoPessoaInput dados, 
            int oidPessoa, 
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext)
        {
            // The address is saved before its Oid is read, because the aditivos and classificações
            // below are keyed by that Oid.
            Enterprise.Models.Endereco endereco = EnderecoCommonHelper.CriarEnderecoEntity(dados, oidPessoa, dbContext);

            dbContext.SaveOrUpdateEntity(endereco);

            dbContext.SaveOrUpdateEntity(EnderecoCommonHelper.CriarOuObterAditivoLatitude(dados, endereco.Oid, dbContext));
            dbContext.SaveOrUpdateEntity(EnderecoCommonHelper.CriarOuObterAditivoLongitude(dados, endereco.Oid, dbContext));

            foreach(var categoriaOid in dados.CategoriasOids)
                EnderecoCommonHelper.CriarClassificacao(endereco.Oid, categoriaOid, dbContext);

            // The log gets the same dbContext and transactionContext as the address writes.
            new GravarLogOperacao().Executar(_GerarDadosLog(dados, oidPessoa, endereco.Oid, Operacao.INCLUSAO), dbContext, transactionContext);

            return new()
            {
                Resultado = endereco.ConverterObjetoEnderecoEmEnderecoOutput(),
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// For address 15 of person 3, Historico reads "Cadastro Endereço [15] - Pessoa [3]".
        /// </summary>
        private GravarLogOperacaoInput _GerarDadosLog(CadastrarEnderecoPessoaInput dados, int oidPessoa, int oidEndereco, Operacao tipo)
            => new()
            {
                Tipo = tipo,
                Historico = $"Cadastro Endereço [{oidEndereco}] - Pessoa [{oidPessoa}]",
                Filial = string.Empty,
                Opcao = "Enterprise API - Pessoa Endereço - Cadastro",
                Arquivo = "EnderecoCad",
                UsuarioOid = dados.UsuarioOid
            };

        #region Funções Auxiliares

		/// <summary>
		/// Built once per instance by the field initializer. The wrapped lookup fetches the
		/// UTILIZAR_BAIRROS_PRE_CADASTRADOS parameter under the GERAL category through
		/// ObterParametros.
		/// </summary>
		private Func<EnterpriseDBContext, ResultadoOperacao<ObterParametroOutput>> _BuscarParametroUsarBairrosPreCadastrados =
			new MemoizeOneArgument<EnterpriseDBContext, ResultadoOperacao<ObterParametroOutput>>
            (
				(dbContext) => {
					var parametroInput = new ObterParametroInput()
					{
						NomeInterno = Parametros.SistemaVendas.Geral.UTILIZAR_BAIRROS_PRE_CADASTRADOS,
						OidItem = Oid.Categoria.GERAL
					};

					return new ObterParametros().Executar(parametroInput, dbContext, true);
				}

			).Memoize();

		/// <summary>
		/// Same pattern for the per-filial CEP parameter: the tuple carries the filial Oid, used as
		/// OidItem, and the context to query.
		/// </summary>
		private Func<(int FilialOid, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>> _BuscarParametroCarregarEnderecoPorCep =
			new MemoizeOneArgument<(int FilialOid, EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>>
            (
				(input) => {
					var parametroInput = new ObterParametroInput()
					{
						NomeInterno = Parametros.NucleoComum.Filial.OBTER_ENDERECO_PELO_CEP,
						OidItem = input.FilialOid
					};

					return new ObterParametros().Executar(parametroInput, input.dbContext, true);
				}

			).Memoize();

		#endregion
	}
}
