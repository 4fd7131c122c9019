/*
 * Saves a supplier's answers to a price collection as draft rows, after checking each answer
 * against the collection found through an external access identifier. Executar opens a
 * transaction, runs _ExecutarValidacoes, and then either calls _SalvarNoBanco or builds an E000A
 * error carrying the validation message. Validation and saving both resolve the HistoricoRecado
 * record through _ObterDadosAposUrlTratada, which keeps the last path segment of the decoded
 * identifier and looks it up through a memoized query. Per-item checks also read quantities over a
 * separate raw SQL connection.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB.TransactionContext;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.ColetaPrecos.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.ColetaPrecos;


public class RegistrarDadosDeColetaFornecedorColetaPreco
{
    public ResultadoOperacao<List<RegistrarDadosDeColetaOutput>> Executar(
        List<RegistroDadosInput>? dados,
        string IdentificadorAcessoExterno,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext)
    {
        try
        {
            // A null list becomes empty, so the loops in validation and saving add no rules and no
            // rows.
            dados = dados ?? new List<RegistroDadosInput>();

            // The transaction starts before validation, so the inserts in _SalvarNoBanco run
            // inside it. Commit below also runs when validation fails, and in that case it closes
            // a transaction with no writes.
            transactionContext.BeginTransaction(dbContext);

            var resultadoValidacao = _ExecutarValidacoes(IdentificadorAcessoExterno, dados, dbContext);

            ResultadoOperacao<List<RegistrarDadosDeColetaOutput>> resultadoOperacao;

            if (resultadoValidacao.DadosValidos)
            {
                resultadoOperacao = _SalvarNoBanco(dados, IdentificadorAcessoExterno, dbContext, transactionContext);

            }
            else
            {
                // A validation failure is returned as an ordinary ERRO result rather than thrown,
                // and the pipeline's message fills %mensagem in the E000A text.
                resultadoOperacao = new ResultadoOperacao<List<RegistrarDadosDeColetaOutput>>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar(
                            "E000A",
                            new Dictionary<string, string>
                            {
                                {"%mensagem", resultadoValidacao.Mensagem }
                            }
                        ),
                    }
                };
            }

            transactionContext.Commit();

            return resultadoOperacao;
        }
        catch (Exception ex)
        {
            // Any exception, including one from SaveChanges partway through the save loop, rolls
            // back the transaction before it is mapped to an error result.
            transactionContext.Rollback();

            return ObterResultadoOperacaoParaExcecao<List<RegistrarDadosDeColetaOutput>>.Obter(ex);
        }
    }

    /// <summary>
    /// Builds one pipeline over the whole list and adds seven rules per item, each capturing that
    /// item. The pipeline's Executar then yields DadosValidos and Mensagem for the caller.
    /// </summary>
    public ResultadoValidacao<List<RegistroDadosInput>> _ExecutarValidacoes(
        string IdentificadorAcessoExterno,
        List<RegistroDadosInput> dados,
        EnterpriseDBContext dbContext
    )
    {
		
			// This may be null when no record matches. The quantity and item rules take its
			// identifier and supplier for their queries.
			var historicoRecado = _ObterDadosAposUrlTratada(IdentificadorAcessoExterno, dbContext);

			// The rules ignore the parameter the pipeline passes and read the captured item and
			// record instead.
			var resultadoValidacao = new PipelineValidacoes<List<RegistroDadosInput>>(dados);
			
			// For each item the rules check price, delivery days, that the record exists, and that
			// its validity date is unset or later than the database clock. They also check that
			// the quantity does not exceed any matching FORNECEDORCOLETA row, that the item
			// belongs to this collection and supplier, and that no draft exists for the same item
			// and supplier. All over an empty row set is true, so an unknown item passes the
			// quantity rule and is caught by the Any rule after it.
			foreach(var dado in dados)
			{
				// A null quantity counts as non-zero, because null != 0 is true, so it still needs
				// a positive price and positive days. For example, quantity 0 with price 0 passes,
				// while quantity 5 or null with price 0 fails. The messages are built when each
				// rule is added, which is why the expiry text uses ?. on a record that may be
				// null.
				resultadoValidacao.Adicionar(
				   (_) => dado.Quantidade != 0 ? dado.PrecoUnitario > 0 : dado.PrecoUnitario >= 0,
					"É necessário que o preço unitário seja maior que 0.")
			   
				   .Adicionar(
					   (_) => dado.Quantidade != 0 ? dado.PrazoEntregaEmDias > 0 : dado.PrazoEntregaEmDias >= 0,
					   "É necessário que o prazo de entrega em dias seja maior que 0."
				   )
				   
				   .Adicionar(
					   (_) => historicoRecado != null,
					   "Coleta não encontrada."
				   )
				   
				   .Adicionar(
					   (_) => historicoRecado.Validade == null || historicoRecado.Validade > new ObterDataHoraBD().Executar(dbContext),
					   $"O prazo para preenchimento da Coleta expirou {historicoRecado?.Validade}."
				   )           

				   .Adicionar(
					   (_) => dado.Quantidade >= 0 && _ListarProdutosOid(historicoRecado.IdentificadorAcessoExterno, dado.DetalheColetaOid, historicoRecado.FornecedorOid,  dbContext)
							   .All(p => dado.Quantidade <= p.Quantidade) || dado.Quantidade == null,
						"É necessário que a quantidade escolhida esteja entre 0 e a quantidade disponível."
				   )
				   
				   .Adicionar(
					   (_) => _ListarProdutosOid(historicoRecado.IdentificadorAcessoExterno, dado.DetalheColetaOid, historicoRecado.FornecedorOid,  dbContext)
							   .Any(p => p.DetalheColetaOid == dado.DetalheColetaOid),
						   $"Item não encontrado:{dado.DetalheColetaOid}  para a coleta e fornecedor."
				   )
				 
				   .Adicionar(
					   (_) => !dbContext.RascunhoFornecedorColeta
								.Any(rfc => rfc.DetalheColetaOid == dado.DetalheColetaOid && rfc.FornecedorOid == historicoRecado.FornecedorOid),
					   $"Item já possui coleta de preço preenchida: {dado.DetalheColetaOid}."
				   );
			}

        return resultadoValidacao.Executar();
    }

    /// <summary>
    /// Opens its own SqlConnection from the context's connection string, separate from the
    /// context's connection. It returns the FORNECEDORCOLETA rows for one detail and supplier,
    /// reached through the HistoricoRecado that has the given identifier. Validation calls it twice
    /// per item.
    /// </summary>
    public List<DetalheColetaOutput> _ListarProdutosOid(string IdentificadorAcessoExterno, int DetalheColetaOid, int FornecedorOid, EnterpriseDBContext dbContext)
    {
        using (var connection = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
        {
            connection.Open();

            string sql =
                @"SELECT  DC.OID AS DCOID, FC.QUANTIDADE AS Quantidade
                        FROM COLETA_R C
                        LEFT JOIN DETALHECOLETA DC ON C.OID = DC.RCOLETA
                        LEFT JOIN DETALHESOLICITACAO DS ON DC.RDETALHESOLICITACAO = DS.OID
                        LEFT JOIN INSUMO_R INSUMO ON DS.RINSUMO = INSUMO.OID 
                        LEFT JOIN UNIDADE_R UNIDADE ON DS.RUNIDADE = UNIDADE.OID
                        LEFT JOIN HistoricoRecado HR ON C.OID = HR.rItem 
                        LEFT JOIN PRODUTOCAD PR ON PR.Codpro = INSUMO.CODIGOEXTERNO
                        LEFT JOIN PESSOA_R B ON PR.CODFOR = B.OID
                        INNER JOIN FORNECEDORCOLETA FC ON DC.OID = FC.RDETALHECOLETA and FC.RFORNECEDOR =  HR.rFornecedor
                        LEFT JOIN RascunhoFornecedorColeta RFC on RFC.rFornecedor = FC.rFornecedor and RFC.rDetalheColeta =  FC.rDetalheColeta
                        WHERE C.OID > 7 AND HR.IdentificadorAcessoExterno = @IdentificadorAcessoExterno AND FC.RDETALHECOLETA = @DetalheColetaOid AND FC.RFORNECEDOR = @FornecedorOid";

            using (var command = new SqlCommand(sql, connection))
            {
                // A null identifier is sent as empty text so that the parameter always carries a
                // value.
                command.Parameters.AddWithValue("@IdentificadorAcessoExterno", IdentificadorAcessoExterno ?? string.Empty);
                command.Parameters.AddWithValue("@DetalheColetaOid", DetalheColetaOid);
                command.Parameters.AddWithValue("@FornecedorOid", FornecedorOid);

                using (var reader = command.ExecuteReader())
                {
                    List<DetalheColetaOutput> dados = new List<DetalheColetaOutput>();

                    while (reader.Read())
                    {
                        // Each row gives the detail id and the FORNECEDORCOLETA quantity that
                        // validation uses as the upper bound.
                        DetalheColetaOutput dado = new DetalheColetaOutput
                        {
                            DetalheColetaOid = (int)reader["DCOID"],
                            Quantidade = (decimal)reader["Quantidade"]
                        };

                        dados.Add(dado);
                    }

                    reader.Close();
                    return dados;
                }
            }
        }
    }






    /// <summary>
    /// The lookup is wrapped by MemoizeOneArgument and keyed by the identifier and context pair,
    /// and it is held per instance. SingleOrDefault returns null when nothing matches and throws
    /// when more than one record does, which Executar's catch turns into an error result.
    /// </summary>
    private Func<(string, EnterpriseDBContext), HistoricoRecado?> _ObterDadosHistoricoRecado =
        new MemoizeOneArgument<(string, EnterpriseDBContext), HistoricoRecado?>((input) =>
    {

        return input.Item2.HistoricoRecado
            .Where(x => x.IdentificadorAcessoExterno == input.Item1)
            .SingleOrDefault();

    }).Memoize();


    private HistoricoRecado? _ObterDadosAposUrlTratada(
        string url,
        EnterpriseDBContext dbContext
    )
    {

        // Decodes the identifier and keeps the text after its last slash, so a full URL and a bare
        // token resolve alike. For example, "a%2Fb%2Fxyz" decodes to "a/b/xyz" and yields "xyz".
        string urlDecodificada = System.Net.WebUtility.UrlDecode(url);
		    string ultimaParte = urlDecodificada.Split("/").Last();

        return _ObterDadosHistoricoRecado((ultimaParte, dbContext));
    }
    

    /// <summary>
    /// Inserts one draft row per input item, then returns one output per saved row that joins the
    /// record's fields with the row's own values.
    /// </summary>
    public ResultadoOperacao<List<RegistrarDadosDeColetaOutput>> _SalvarNoBanco(
        List<RegistroDadosInput> dados,
						string IdentificadorAcessoExterno,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext
    )
    {
		
			// Saving runs only after validation passed, and validation includes the rule that this
			// record exists.
			var historicoRecado = _ObterDadosAposUrlTratada(IdentificadorAcessoExterno, dbContext);

			List<RascunhoFornecedorColeta> itens = new List<RascunhoFornecedorColeta>();

			foreach(var dado in dados)
			{
					var item = new RascunhoFornecedorColeta
					{
						Oid = new GerarOid().Executar<RascunhoFornecedorColeta>(dbContext),
						FornecedorOid = historicoRecado.FornecedorOid,
						DetalheColetaOid = dado.DetalheColetaOid,
						Quantidade = dado.Quantidade,
						PrecoUnitario = dado.PrecoUnitario,
						PrazoEntregaEmDias = dado.PrazoEntregaEmDias
					};

					// Each row is added and saved inside the open transaction before the next
					// item's Oid is generated.
					dbContext.Add(item);
					dbContext.SaveChanges();
					itens.Add(item);
			}
			
			// Observacao comes from ObservacaoRascunho, and FornecedorOidColetaRascunho repeats
			// the supplier that each draft took from the record.
			var resultadoOperacao = new ResultadoOperacao<List<RegistrarDadosDeColetaOutput>>()
			{
				Resultado = itens.Select(
				item => new RegistrarDadosDeColetaOutput
				{
					OidHistoricoRecado = historicoRecado.Oid,
					ItemOid = historicoRecado.ItemOid,
					CategoriaOid = historicoRecado.CategoriaOid,
					CriadoPorOid = historicoRecado.CriadoPorOid,
					LidoPorOid = historicoRecado.LidoPorOid,
					Assunto = historicoRecado.Assunto,
					Texto = historicoRecado.Texto,
					Contato = historicoRecado.Contato,
					TelefoneContato = historicoRecado.TelefoneContato,
					DataCriacao = historicoRecado.DataCriacao,
					DataLeitura = historicoRecado.DataLeitura,
					IdentificadorAcessoExterno = historicoRecado.IdentificadorAcessoExterno,
					FornecedorOid = historicoRecado.FornecedorOid,
					Validade = historicoRecado.Validade,
					FormaDePagarOid = historicoRecado.FormaDePagarOid,
					ValorFrete = historicoRecado.ValorFrete,
					ValorOutrasDespesas = historicoRecado.ValorOutrasDespesas,
					Encerrado = historicoRecado.Encerrado,
					Observacao = historicoRecado.ObservacaoRascunho,
					FornecedorOidColetaRascunho = item.FornecedorOid,
					DetalheColetaOid = item.DetalheColetaOid,
					Quantidade = item.Quantidade,
					PrecoUnitario = item.PrecoUnitario,
					PrazoEntregaEmDias = item.PrazoEntregaEmDias,
					OidRascunho = item.Oid
				}
							).ToList()
			};

        return resultadoOperacao;
    }
    
}
