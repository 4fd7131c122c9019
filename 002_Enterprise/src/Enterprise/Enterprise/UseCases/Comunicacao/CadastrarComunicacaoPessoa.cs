/*
 * Creates a contact entry for a person inside one transaction. Executar opens the transaction and
 * runs the validation pipeline; only if it passes does _ContinuarAposValidacoes insert the row and
 * write an operation log through the same dbContext and transactionContext. A validation failure
 * comes back as an E000A error result rather than an exception. Any exception rolls the
 * transaction back and is turned into an error result.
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
	/// Cadastra uma comunicação (telefone, e-mail, WhatsApp...) de uma pessoa
	/// (POST /api/pessoas/{oidPessoa}/comunicacao).
	/// </summary>
	public class CadastrarComunicacaoPessoa : ICadastrarComunicacaoPessoa
	{
		public ResultadoOperacao<ComunicacaoOutput> Executar(CadastrarComunicacaoPessoaInput dados, int oidPessoa, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
		{
			try
			{
				// Begun before validation, so the database checks for person and address also run
				// inside this transaction.
				transactionContext.BeginTransaction(dbContext);

				// A null body becomes an empty input, so the checks report messages instead of
				// throwing NullReferenceException on dados.
				dados ??= new CadastrarComunicacaoPessoaInput();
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

				// Commit also runs on the invalid path; validation only reads, so in that case it
				// just closes the transaction.
				transactionContext.Commit();

				return retorno;
			}
			catch (Exception ex)
			{
				// Undoes everything saved since BeginTransaction, including the new row when the
				// log step throws after SaveChanges.
				transactionContext.Rollback();
				return ObterResultadoOperacaoParaExcecao<ComunicacaoOutput>.Obter(ex);
			}
		}

		public ResultadoValidacao<CadastrarComunicacaoPessoaInput> _ExecutarValidacoes(CadastrarComunicacaoPessoaInput dados, int oidPessoa, EnterpriseDBContext dbContext)
		{
			// The email format is checked only for email categories. An address is checked only
			// when OidEndereco is above ENDERECO_PADRAO, and it must then belong to this same
			// person; a lower or equal value skips that check.
			return new PipelineValidacoes<CadastrarComunicacaoPessoaInput>(dados)
				.Adicionar(_ => dados.UsuarioOid > 0, "Não foi possível obter o OidUsuario através do Token.")
				.Adicionar(_ => oidPessoa > 0 && dbContext.Pessoas.Any(p => p.Oid == oidPessoa), $"Pessoa de Oid [{oidPessoa}] não encontrada.")
				.Adicionar(_ => ComunicacaoPessoaHelper.EhCategoriaValida(dados.CategoriaOid), $"Categoria [{dados.CategoriaOid}] não é permitida para comunicações de pessoa.")
				.Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Valor), "O valor da comunicação é obrigatório.")
				.Adicionar(_ => !ComunicacaoPessoaHelper.EhCategoriaEmail(dados.CategoriaOid) || ComunicacaoPessoaHelper.ValidarFormatoEmail(dados.Valor), $"E-mail [{dados.Valor}] inválido.")
				.Adicionar(_ => !(dados.OidEndereco > EnderecoDefault.ENDERECO_PADRAO) || dbContext.Enderecos.Any(e => e.Oid == dados.OidEndereco && e.PessoaOid == oidPessoa),
					$"Endereço de Oid [{dados.OidEndereco}] para Pessoa Oid [{oidPessoa}] não encontrado.")
				.Executar();
		}

		public ResultadoOperacao<ComunicacaoOutput> _ContinuarAposValidacoes(CadastrarComunicacaoPessoaInput dados, int oidPessoa, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
		{
			// Valor is trimmed before storing; validation has already rejected null or blank
			// values, so Trim cannot fail here. Any OidEndereco at or below ENDERECO_PADRAO is
			// stored as ENDERECO_PADRAO itself, so 0 or a negative value becomes the default
			// address.
			var comunicacao = new Models.Comunicacao
			{
				Oid = new GerarOid().Executar<Models.Comunicacao>(dbContext),
				ItemOid = oidPessoa,
				CategoriaOid = dados.CategoriaOid,
				Valor = dados.Valor.Trim(),
				EnderecoOid = dados.OidEndereco > EnderecoDefault.ENDERECO_PADRAO ? dados.OidEndereco : EnderecoDefault.ENDERECO_PADRAO
			};

			dbContext.Add(comunicacao);
			dbContext.SaveChanges();

			new GravarLogOperacao().Executar(new GravarLogOperacaoInput
			{
				Tipo = Operacao.INCLUSAO,
				Historico = $"Cadastro Comunicação [{comunicacao.Oid}] - Pessoa [{oidPessoa}]",
				Filial = string.Empty,
				Opcao = "Enterprise API - Pessoa Comunicação - Cadastro",
				Arquivo = "ComunicacaoCad",
				UsuarioOid = dados.UsuarioOid
			}, dbContext, transactionContext);

			return ResultadoOperacao<ComunicacaoOutput>.Sucesso(ComunicacaoPessoaHelper.ConverterEmOutput(comunicacao, oidPessoa, dbContext));
		}
	}
}
