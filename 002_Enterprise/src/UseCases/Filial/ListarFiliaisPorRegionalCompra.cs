/*
 * Lists the FILIALCAD rows the given user is linked to that also belong to a given regional
 * category or its direct subcategories, ordered by NOME. Executar validates both ids first. Only
 * when both are positive does it run a raw SQL query on a new connection, map each row and wrap
 * the list in a SUCCESS result. A failed validation becomes an E000A error whose message
 * ObterMensagemErro builds.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Enterprise.Oids;
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;

namespace Enterprise.UseCases.Filial;


public class ListarFiliaisPorRegionalCompra
{
    public ResultadoOperacao<ListarFiliaisPorRegionalCompraOutput> Executar(FilialPorRegionalCompraInput input, EnterpriseDBContext dbContext)
    {

        // A null input becomes a default record with both oids at 0, so it reaches the validation
        // error instead of throwing.
        input = input ?? new FilialPorRegionalCompraInput();

        var result = _ExecutarValidacoes(input, dbContext);

        // The validator's message fills the %mensagem placeholder of E000A, and the query is never
        // run on this path.
        var resultado = result.DadosValidos ? this._ContinuarAposValidacoes(input, dbContext) :
                      new ResultadoOperacao<ListarFiliaisPorRegionalCompraOutput>
                      {
                          Resultado = null,
                          Status = StatusOperacao.ERRO,
                          Erro = new ErroSistema
                          {
                              CodigoErro = "E000A",
                              Mensagem = new ObterMensagemErro().Executar("E000A", new(){
                                { "%mensagem", result.Mensagem }
                              })
                          }
                      };

        return resultado;
    }

    public ResultadoValidacao<FilialPorRegionalCompraInput> _ExecutarValidacoes(FilialPorRegionalCompraInput input, EnterpriseDBContext dbContext)
    {
        // Both ids must be positive, so 0 or a negative value fails, including the defaults from a
        // null input.
        return new PipelineValidacoes<FilialPorRegionalCompraInput>(input)
                        .Adicionar(p => p.UsuarioOid > 0, "O usuário deve ser informado.")
                        .Adicionar(p => p.RegionalOid > 0, "Informe oid da regional compras")
                        .Executar();
    }

    public ResultadoOperacao<ListarFiliaisPorRegionalCompraOutput> _ContinuarAposValidacoes(FilialPorRegionalCompraInput input, EnterpriseDBContext dbContext)
    {

        // Opens its own SqlConnection from the context's connection string instead of reusing the
        // context's connection, and disposes it on return.
        using (SqlConnection connection = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
        {
            connection.Open();

            using (SqlCommand command = new SqlCommand(this._ObterSqlConsulta(input), connection))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                List<FilialPorRegionalCompraOutPut> lstFiliais = new List<FilialPorRegionalCompraOutPut>();
                while (reader.Read())
                {
                    // NOME is cast directly, so a NULL NOME throws InvalidCastException. FILIAL
                    // uses as, so a NULL becomes a null Codigo. OID must be an int column.
                    lstFiliais.Add(new FilialPorRegionalCompraOutPut
                    {
                        Nome = (string)reader["NOME"],
                        Codigo = reader["FILIAL"] as string,
                        Oid  = (int)reader["OID"]
                    });
                }

                // A query with no rows still yields SUCCESS with an empty Filiais list. The Select
                // copies each item into a new record with the same values.
                return new ResultadoOperacao<ListarFiliaisPorRegionalCompraOutput>
                {
                    Resultado = new ListarFiliaisPorRegionalCompraOutput
                    {
                        Filiais = lstFiliais.Select(t => new FilialPorRegionalCompraOutPut { 
                            Nome = t.Nome,
                            Codigo = t.Codigo,
                            Oid = t.Oid,
                        }).ToList()
                    },
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            }
        }
    }

    private string _ObterSqlConsulta(FilialPorRegionalCompraInput input)
    {

        // A row is kept only if it passes both IN filters. The first needs the user's UTILIZACAO
        // link. The second needs an ADITIVO entry with RDEFINICAO 26805 whose NVALOR is a
        // REGIONAL_COMPRAS descendant that either is the regional or has it as RSUPER. For
        // RegionalOid 10, category 10 and categories with RSUPER 10 match, but their own children
        // do not.
        return $@"SELECT OID, NOME, FILIAL FROM FILIALCAD WHERE 
        OID IN
            (
                SELECT RUTILIZADO FROM UTILIZACAO 
                WHERE RITEM = {input.UsuarioOid}
            ) AND OID IN 
            (
                SELECT RITEM FROM ADITIVO WHERE RDEFINICAO = 26805 AND NVALOR IN 
                (
                    SELECT CA.OID FROM DESCENDENCIA DE
                    INNER JOIN CATEGORIA CA ON DE.RSUB = CA.OID AND DE.RSUPER = {Oid.Categoria.REGIONAL_COMPRAS}
                    WHERE CA.OID = {input.RegionalOid} OR CA.RSUPER = {input.RegionalOid}
		        )   
            ) ORDER BY NOME";
    }
}
