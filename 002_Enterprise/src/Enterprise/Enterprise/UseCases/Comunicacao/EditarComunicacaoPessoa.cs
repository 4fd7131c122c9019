/*
 * Updates a person's communication (its category, its value and an optional address) inside a
 * transaction. Executar begins the transaction and replaces a null input with an empty one. It
 * then runs _ExecutarValidacoes and, only if every rule passes, _ContinuarAposValidacoes applies
 * the changes, saves, logs and builds the output. Invalid data yields an E000A error result, and
 * exceptions roll back and are converted by ObterResultadoOperacaoParaExcecao. Both helpers are
 * public, but they depend on Executar having opened the transaction, and the second also depends
 * on validation having succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Comunicacao.Helpers;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Comunicacao
{
	/// <summary>
	/// Edita uma comunicação de uma pessoa (PATCH /api/pessoas/{oidPessoa}/comunicacao/{oid}).
	/// </summary>
	public class EditarComunicacaoPessoa : IEditarComunicacaoPessoa
	{
		public ResultadoOperacao<ComunicacaoOutput> Executar(EditarComunicacaoPessoaInput dados, int oidPessoa, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
		{
			try
			{
				transactionContext.BeginTransaction(dbContext);

				// A null body becomes an empty input, so the rules read default values (ids 0,
				// Valor null) and report them as validation errors instead of throwing.
				dados ??= new EditarComunicacaoPessoaInput();
				var validacao = _ExecutarValidacoes(dados, oidPessoa, dbContext);

				var retorno = validacao.DadosValidos
					? _ContinuarAposValidacoes(dados, oidPessoa, dbContext, transactionContext)
					: new ResultadoOperacao<ComunicacaoOutput>
					{
						Resultado = null,
						Status = StatusOperacao.ERRO,
						Erro = new ErroSistema
						{
							CodigoErro = "E000A",
							Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacao.Mensagem } })
						}
					};

				transactionContext.Commit();

				return retorno;
			}
			catch (Exception ex)
			{
				transactionContext.Rollback();
				return ObterResultadoOperacaoParaExcecao<ComunicacaoOutput>.Obter(ex);
			}
		}

		public ResultadoValidacao<EditarComunicacaoPessoaInput> _ExecutarValidacoes(EditarComunicacaoPessoaInput dados, int oidPessoa, EnterpriseDBContext dbContext)
		{
			// The e-mail format rule applies only when the category is e-mail; for any other
			// category its first operand is already true. The address rule checks ownership only
			// when OidEndereco is above ENDERECO_PADRAO, so a value at or below it passes here.
			return new PipelineValidacoes<EditarComunicacaoPessoaInput>(dados)
				.Adicionar(_ => dados.UsuarioOid > 0, "Não foi possível obter o OidUsuario através do Token.")
				.Adicionar(_ => dados.Oid > 0, "Oid da comunicação é obrigatório.")
				.Adicionar(_ => oidPessoa > 0 && dbContext.Pessoas.Any(p => p.Oid == oidPessoa), $"Pessoa de Oid [{oidPessoa}] não encontrada.")
				.Adicionar(_ => dbContext.Comunicacoes.Any(c => c.Oid == dados.Oid && c.ItemOid == oidPessoa), $"Comunicação de Oid [{dados.Oid}] para Pessoa Oid [{oidPessoa}] não encontrada.")
				.Adicionar(_ => ComunicacaoPessoaHelper.EhCategoriaValida(dados.CategoriaOid), $"Categoria [{dados.CategoriaOid}] não é permitida para comunicações de pessoa.")
				.Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Valor), "O valor da comunicação é obrigatório.")
				.Adicionar(_ => !ComunicacaoPessoaHelper.EhCategoriaEmail(dados.CategoriaOid) || ComunicacaoPessoaHelper.ValidarFormatoEmail(dados.Valor), $"E-mail [{dados.Valor}] inválido.")
				.Adicionar(_ => !(dados.OidEndereco > EnderecoDefault.ENDERECO_PADRAO) || dbContext.Enderecos.Any(e => e.Oid == dados.OidEndereco && e.PessoaOid == oidPessoa),
					$"Endereço de Oid [{dados.OidEndereco}] para Pessoa Oid [{oidPessoa}] não encontrado.")
				.Executar();
		}

		public ResultadoOperacao<ComunicacaoOutput> _ContinuarAposValidacoes(EditarComunicacaoPessoaInput dados, int oidPessoa, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
		{
			// Validation has already confirmed that this row exists for this person, so First is
			// used.
			var comunicacao = dbContext.Comunicacoes.Where(c => c.Oid == dados.Oid && c.ItemOid == oidPessoa).First();

			comunicacao.CategoriaOid = dados.CategoriaOid;
			// Valor is non-null here because blank values were rejected, and it is stored without
			// surrounding spaces.
			comunicacao.Valor = dados.Valor.Trim();
			// Any OidEndereco not above ENDERECO_PADRAO, such as 0, is stored as ENDERECO_PADRAO.
			// A lower value is therefore never written on this path.
			comunicacao.EnderecoOid = dados.OidEndereco > EnderecoDefault.ENDERECO_PADRAO ? dados.OidEndereco : EnderecoDefault.ENDERECO_PADRAO;

			dbContext.Update(comunicacao);
			dbContext.SaveChanges();

			new GravarLogOperacao().Executar(new GravarLogOperacaoInput
			{
				Tipo = Operacao.ATUALIZACAO,
				Historico = $"Edição Comunicação [{comunicacao.Oid}] - Pessoa [{oidPessoa}]",
				Filial = string.Empty,
				Opcao = "Enterprise API - Pessoa Comunicação - Edição",
				Arquivo = "ComunicacaoEdi",
				UsuarioOid = dados.UsuarioOid
			}, dbContext, transactionContext);

			// The output is built from the updated tracked entity, after SaveChanges and the log
			// write.
			return ResultadoOperacao<ComunicacaoOutput>.Sucesso(ComunicacaoPessoaHelper.ConverterEmOutput(comunicacao, oidPessoa, dbContext));
		}
	}
}
