/*
 * Returns the addresses found for one person, one branch code or one address id, each with its
 * classification categories. Executar replaces a null input with a new instance and runs
 * _ExecutarValidacoes. Only when the data is valid does it call _ContinuarAposValidacoes. A failed
 * validation becomes an error result with code E000A that carries the validation message, and an
 * exception becomes a result through ObterResultadoOperacaoParaExcecao. _ContinuarAposValidacoes
 * picks one of four SQL texts according to the key given and runs it. It then folds the joined
 * rows, one per address and category pair, into one output per address holding a list of
 * categories.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Endereco
{
    public class ObterEnderecosPessoa : IObterEnderecosPessoa
    {
		public ResultadoOperacao<List<ObterEnderecosPessoaOutput>> Executar(ObterEnderecosPessoaInput input, EnterpriseDBContext dbContext)
		{
			try
			{
				// A null input is replaced here so that the validators read fields of a real
				// object instead of dereferencing null.
				input ??= new ObterEnderecosPessoaInput();
				ResultadoValidacao<ObterEnderecosPessoaInput> resultadoValidacoes = _ExecutarValidacoes(input, dbContext);
				return resultadoValidacoes.DadosValidos
					? _ContinuarAposValidacoes(input, dbContext)
					: new ResultadoOperacao<List<ObterEnderecosPessoaOutput>>()
					{
						Resultado = null,
						Status = StatusOperacao.ERRO,
						Erro = new ErroSistema()
						{
							CodigoErro = "E000A",
							Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
							{
								{ "%mensagem", resultadoValidacoes.Mensagem }
							})
						}
					};
			}
			catch (Exception exception)
			{
				// Everything from validation through SQL execution and row mapping runs inside the
				// try, so callers get a ResultadoOperacao instead of an exception.
				return ObterResultadoOperacaoParaExcecao<List<ObterEnderecosPessoaOutput>>.Obter(exception);
			}
		}

		public ResultadoValidacao<ObterEnderecosPessoaInput> _ExecutarValidacoes(ObterEnderecosPessoaInput filtros, EnterpriseDBContext dbContext)
		{
			// A key counts as given when its oid is above 7 or, for the branch, when the code is
			// not blank. The rules require at least one key and exactly one key, and every given
			// classification id must be above 7. Example: OidPessoa 10 together with CodigoFilial
			// "X" passes the first rule but fails the second, because the count is 2.
			var pipelineValidacoes = new PipelineValidacoes<ObterEnderecosPessoaInput>(filtros)
			   .Adicionar(x => x.OidPessoa > 7 || !string.IsNullOrWhiteSpace(x.CodigoFilial) || x.OidEndereco > 7, "Informe o OID da pessoa (ou Código da Filial, ou Oid do Endereço).")
			   .Adicionar(x => (x.OidPessoa > 7 ? 1 : 0) + (!string.IsNullOrWhiteSpace(x.CodigoFilial) ? 1 : 0) + (x.OidEndereco > 7 ? 1 : 0) == 1, "Informe apenas um desses campos: OidPesssoa, CodigoFilial e OidEndereco.")
			   .Adicionar(x => x.OidClassificacaoEndereco == null || x.OidClassificacaoEndereco.Length == 0 || !x.OidClassificacaoEndereco.Where(a => a <= 7).Any(), "Foi informado OidClassificacao inválido.")
			   .Executar();
			return pipelineValidacoes;
		}

		private ResultadoOperacao<List<ObterEnderecosPessoaOutput>> _ContinuarAposValidacoes(ObterEnderecosPessoaInput input, EnterpriseDBContext dbContext)
		{
			var enderecos = new List<ObterEnderecosPessoaOutput>();

			var parametros = new List<ParametroSQL>();
			string sql = "",
				   filtroClassificacao = "",
				   ordenarClassfParaEndPF, ordenarClassfParaEndPJ;
			// The category filter is built only when the address key is not set. Since validation
			// allows exactly one key, it ends up only in the person and branch queries, which are
			// the ones with a filtroClassificacao slot.
			if (input.OidClassificacaoEndereco != null && input.OidClassificacaoEndereco.Length > 0 && input.OidEndereco <= 7)
			{
				string parametrosClassif = "";

				int i = 1;
				foreach (int oidClassificacao in input.OidClassificacaoEndereco)
				{
					// Each id gets its own numbered parameter, so only parameter names go into the
					// SQL text. Example: ids [20, 30] produce "@CLASSIF1,@CLASSIF2" with
					// @CLASSIF1=20 and @CLASSIF2=30.
					parametrosClassif += (i > 1 ? "," : "") + $"@CLASSIF{i}";
					parametros.Add(new ParametroSQL() { Nome = $"@CLASSIF{i}", Valor = oidClassificacao });
					i++;
				}
				if (input.RetornarTodasClassificacoes)
				{
					// The EXISTS test keeps every address that has any of the requested categories
					// but still returns all of that address's category rows. The else branch
					// returns only the matching category rows.
					filtroClassificacao = "AND EXISTS(SELECT 1 FROM CLASSIFICACAO C2 WHERE C2.RITEM = EN.OID AND C2.RCATEGORIA IN (" + parametrosClassif + "))";
				}
				else
				{
					filtroClassificacao = "AND CL.RCATEGORIA IN (" + parametrosClassif + ")";
				}
			}

            // These are rank expressions: the four listed category ids map to 0 through 3 and any
            // other id maps to 4. One ranking is used for each kind of owner, and both are pasted
            // into the SELECTs below as sort columns.
            ordenarClassfParaEndPF = @"(CASE WHEN CL.RCATEGORIA = 1067 THEN 0 WHEN CL.RCATEGORIA = 1064 THEN 1 WHEN CL.RCATEGORIA = 1066 THEN 2 WHEN CL.RCATEGORIA = 1068 THEN 3 ELSE 4 END)";
            ordenarClassfParaEndPJ = @"(CASE WHEN CL.RCATEGORIA = 1068 THEN 0 WHEN CL.RCATEGORIA = 1069 THEN 1 WHEN CL.RCATEGORIA = 1064 THEN 2 WHEN CL.RCATEGORIA = 1065 THEN 3 ELSE 4 END)";

            if (input.OidPessoa > 7)
			{
				parametros.Add(new ParametroSQL() { Nome = "@OIDPESSOA", Valor = input.OidPessoa });
				// Only one of ORDEMPF and ORDEMPJ is computed, chosen by whether PE.CID is 45, and
				// the other is 0. This lets one ORDER BY rank both kinds of person. Within a rank,
				// newer addresses come first and OID breaks ties. The inner joins drop addresses
				// that have no classification.
				sql = $@"SELECT EN.OID, EN.RUA, EN.NUMERO, EN.COMPLEMENTO, EN.BAIRRO, EN.CEP, 
                        CI.NOME CIDADE, PR.NOME ESTADO, PA.NOME PAIS, 
                        PR.SIGLA SIGLAUF, PA.SIGLA SIGLAPAIS, CI.DDD, EN.REFERENCIA, 
                        EN.RCIDADE OIDCIDADE, CI.RPROVINCIA OIDESTADO, PR.RPAIS OIDPAIS, 
                        CAT.NOME AS CLASSIFICACAO, CAT.NOMEINTERNO, CAT.OID OIDCLASSIFICACAO, 
                        (CASE WHEN PE.CID = 45 THEN {ordenarClassfParaEndPF} ELSE 0 END) ORDEMPF,
                        (CASE WHEN PE.CID != 45 THEN {ordenarClassfParaEndPJ} ELSE 0 END) ORDEMPJ
                        FROM ITEM PE
                         JOIN ENDERECO_R EN ON EN.RITEM = PE.OID
                         JOIN CIDADE_R CI ON EN.RCIDADE = CI.OID 
                         JOIN PROVINCIA_R PR ON CI.RPROVINCIA = PR.OID 
                         JOIN PAIS_R PA ON PR.RPAIS = PA.OID 
                         JOIN CLASSIFICACAO CL ON CL.RITEM = EN.OID 
                         JOIN CATEGORIA_R CAT ON CAT.OID = CL.RCATEGORIA 
                        WHERE PE.OID = @OIDPESSOA {filtroClassificacao}
                        ORDER BY ORDEMPF, ORDEMPJ, EN.CRIADOEM DESC, EN.OID";
			}
			else if (!string.IsNullOrWhiteSpace(input.CodigoFilial))
			{
				parametros.Add(new ParametroSQL() { Nome = "@FILIAL", Valor = input.CodigoFilial });
				// Branch addresses are ranked with the PJ ordering only. As in the person query,
				// the inner joins return only addresses that have at least one classification.
				sql = $@"SELECT EN.OID, EN.RUA, EN.NUMERO, EN.COMPLEMENTO, EN.BAIRRO, EN.CEP, 
                        CI.NOME CIDADE, PR.NOME ESTADO, PA.NOME PAIS, 
                        PR.SIGLA SIGLAUF, PA.SIGLA SIGLAPAIS, CI.DDD, EN.REFERENCIA, 
                        EN.RCIDADE OIDCIDADE, CI.RPROVINCIA OIDESTADO, PR.RPAIS OIDPAIS, 
                        CAT.NOME AS CLASSIFICACAO, CAT.NOMEINTERNO, CAT.OID OIDCLASSIFICACAO, 
                        {ordenarClassfParaEndPJ} ORDEMPJ
                        FROM FILIALCAD F
                         JOIN ENDERECO_R EN ON EN.RITEM = F.OID
                         JOIN CIDADE_R CI ON EN.RCIDADE = CI.OID 
                         JOIN PROVINCIA_R PR ON CI.RPROVINCIA = PR.OID 
                         JOIN PAIS_R PA ON PR.RPAIS = PA.OID 
                         JOIN CLASSIFICACAO CL ON CL.RITEM = EN.OID 
                         JOIN CATEGORIA_R CAT ON CAT.OID = CL.RCATEGORIA 
                        WHERE F.FILIAL = @FILIAL {filtroClassificacao}
                        ORDER BY ORDEMPJ, EN.CRIADOEM DESC, EN.OID";
			}
			else
			{
				parametros.Add(new ParametroSQL() { Nome = "@OID", Valor = input.OidEndereco });
				if (input.RetornarTodasClassificacoes)
				{
					// The LEFT JOINs return the address even when it has no categories, and
					// produce one row per category when it has some.
					sql = @"SELECT EN.OID, EN.RUA, EN.NUMERO, EN.COMPLEMENTO, EN.BAIRRO, EN.CEP, 
                            CI.NOME CIDADE, PR.NOME ESTADO, PA.NOME PAIS, 
                            PR.SIGLA SIGLAUF, PA.SIGLA SIGLAPAIS, CI.DDD, EN.REFERENCIA, 
                            EN.RCIDADE OIDCIDADE, CI.RPROVINCIA OIDESTADO, PR.RPAIS OIDPAIS, 
                            CAT.NOME AS CLASSIFICACAO, CAT.NOMEINTERNO, CAT.OID OIDCLASSIFICACAO
                            FROM ENDERECO_R EN
                             JOIN CIDADE_R CI ON EN.RCIDADE = CI.OID 
                             JOIN PROVINCIA_R PR ON CI.RPROVINCIA = PR.OID 
                             JOIN PAIS_R PA ON PR.RPAIS = PA.OID 
                             LEFT JOIN CLASSIFICACAO CL ON CL.RITEM = EN.OID 
                             LEFT JOIN CATEGORIA_R CAT ON CAT.OID = CL.RCATEGORIA 
                            WHERE EN.OID = @OID ";
				}
				else
				{
					// Here the category columns are constants. An OIDCLASSIFICACAO of 0 means the
					// loop below adds no category, so Classificacoes stays empty.
					sql = @"SELECT EN.OID, EN.RUA, EN.NUMERO, EN.COMPLEMENTO, EN.BAIRRO, EN.CEP, 
                        CI.NOME CIDADE, PR.NOME ESTADO, PA.NOME PAIS, 
                        PR.SIGLA SIGLAUF, PA.SIGLA SIGLAPAIS, CI.DDD, EN.REFERENCIA, 
                        EN.RCIDADE OIDCIDADE, CI.RPROVINCIA OIDESTADO, PR.RPAIS OIDPAIS, 
                        '' AS CLASSIFICACAO, '' AS NOMEINTERNO, 0 AS OIDCLASSIFICACAO
                        FROM ENDERECO_R EN
                         JOIN CIDADE_R CI ON EN.RCIDADE = CI.OID 
                         JOIN PROVINCIA_R PR ON CI.RPROVINCIA = PR.OID 
                         JOIN PAIS_R PA ON PR.RPAIS = PA.OID
                        WHERE EN.OID = @OID ";
				}
			}

			// Each row is read as a dynamic object whose members are the column aliases used in
			// the SELECT.
			var resultadoSQL = ExecutarSQL.ReadAsDynamic(sql, dbContext, parametros);

			foreach (dynamic objeto in resultadoSQL)
			{
				// Several rows can share one address, so the address is first looked up among the
				// outputs already built. A new output is added only on its first row, which keeps
				// the SQL order of first appearance.
				var endereco = enderecos.Where(x => x.OidEndereco == objeto.OID).FirstOrDefault();
				if (endereco == default)
				{
					// String columns that come back null become empty strings. The id columns are
					// copied without a fallback.
					enderecos.Add(endereco = new ObterEnderecosPessoaOutput()
					{
						OidEndereco = objeto.OID,
						Rua = objeto.RUA ?? "",
						Numero = objeto.NUMERO ?? "",
						Complemento = objeto.COMPLEMENTO ?? "",
						CEP = objeto.CEP ?? "",
						Referencia = objeto.REFERENCIA ?? "",
						Bairro = objeto.BAIRRO ?? "",
						Cidade = objeto.CIDADE ?? "",
						DDDCidade = objeto.DDD ?? "",
						Estado = objeto.ESTADO ?? "",
						SiglaUF = objeto.SIGLAUF ?? "",
						Pais = objeto.PAIS ?? "",
						SiglaPais = objeto.SIGLAPAIS ?? "",
						OidCidade = objeto.OIDCIDADE,
						OidEstado = objeto.OIDESTADO,
						OidPais = objeto.OIDPAIS,
						Classificacoes = new List<CLassificacoesOutput>()
					});
				}

				//Classificacoes
				if (objeto.OIDCLASSIFICACAO > 7)
				{
					// Only category ids above 7 are appended. This filters out the constant 0 of
					// the plain address query and adds one entry per matching row.
					var classificacoes = endereco.Classificacoes;
					classificacoes.Add(new CLassificacoesOutput()
					{
						Oid = objeto.OIDCLASSIFICACAO,
						Nome = objeto.CLASSIFICACAO,
						NomeInterno = objeto.NOMEINTERNO
					});
				}
			}

			// RetornarSomenteUm trims the list to the first address, which for person and branch
			// queries is the top of the ORDER BY. Example: three addresses become a one-element
			// list, while an empty or single-element list is returned unchanged.
			return new ResultadoOperacao<List<ObterEnderecosPessoaOutput>>()
			{
				Resultado = input.RetornarSomenteUm && enderecos.Count() > 1 ? new List<ObterEnderecosPessoaOutput> { enderecos.First() } : enderecos,
				Erro = null,
				Status = StatusOperacao.SUCESSO,
			};
		}

		/// <summary>
		/// The lambda is wrapped in Memoize and exposed as a static Func shared by every instance.
		/// It reads the OID column of FILIALCAD for the row whose FILIAL equals the given code.
		/// </summary>
		private static Func<string, EnterpriseDBContext, int> _ObterOIDFilial = new Memoize<string, EnterpriseDBContext, int>((codigoFilial, dbContext) =>
		{
			return ExecutarSQL.ObterColuna<int>("OID", "FILIALCAD", "FILIAL", codigoFilial, dbContext);
		})._();
	}
}
