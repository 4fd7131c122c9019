/*
 * Looks up one FILIALCAD row by its FILIAL code, limited to rows the given user is linked to in
 * UTILIZACAO. Executar validates the input, then queries a fresh connection built from the EF
 * context's connection string and passes the code as the @codigo parameter. A failed validation
 * and a missing row both return ERRO with code E000A, and a found row returns SUCCESS with its
 * values.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;

namespace Enterprise.UseCases.Filial;


public class ObterFilialPorCodigo
{
    public ResultadoOperacao<ObterFilialPorCodigoOutPut> Executar(ObterFilialPorCodigoInput input, EnterpriseDBContext dbContext)
    {
        // A null input becomes a default record with UsuarioOid 0 and Codigo null, which
        // validation then rejects.
        input = input ?? new ObterFilialPorCodigoInput();

        var result = _ExecutarValidacoes(input, dbContext);

        var resultado = result.DadosValidos ? this._ContinuarAposValidacoes(input, dbContext) :
                      new ResultadoOperacao<ObterFilialPorCodigoOutPut>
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

    public ResultadoValidacao<ObterFilialPorCodigoInput> _ExecutarValidacoes(ObterFilialPorCodigoInput input, EnterpriseDBContext dbContext)
    {
        // Codigo must be non-null and non-empty, so a code made only of whitespace still passes.
        return new PipelineValidacoes<ObterFilialPorCodigoInput>(input)
                        .Adicionar(p => p.UsuarioOid > 0, "O usuário deve ser informado.")
                        .Adicionar(p => !string.IsNullOrEmpty(p.Codigo), "Informe o código da filial para a consulta")
                        .Executar();
    }

    public ResultadoOperacao<ObterFilialPorCodigoOutPut> _ContinuarAposValidacoes(ObterFilialPorCodigoInput input, EnterpriseDBContext dbContext)
    {

        using (SqlConnection connection = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
        {
            connection.Open();

            using (SqlCommand command = new SqlCommand(this._ObterSqlConsulta(input), connection))
            {
                // The code is sent as a parameter instead of being written into the SQL text.
                command.Parameters.AddWithValue("@codigo", input.Codigo);

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // Moves to the first row, if there is one. Only that row is read, and with no
                    // ORDER BY the query does not fix which row is used when several share the
                    // code.
                    reader.Read();

                    // HasRows tells whether the result set has any rows, so after the Read above
                    // it separates not-found from found.
                    if (!reader.HasRows)
                    {
                        // Not-found shares the E000A code with validation failures but carries a
                        // fixed message instead of one built by ObterMensagemErro.
                        return new ResultadoOperacao<ObterFilialPorCodigoOutPut>
                        {
                            Resultado = null,
                            Status = StatusOperacao.ERRO,
                            Erro = new ErroSistema
                            {
                                CodigoErro = "E000A",
                                Mensagem = "Filial não encontrada"
                            }
                        };
                    }

                    return new ResultadoOperacao<ObterFilialPorCodigoOutPut>
                    {
                        Resultado = new ObterFilialPorCodigoOutPut
                        {
                            Nome = reader["NOME"] as string ?? "",
                            Codigo = reader["FILIAL"] as string ?? "",
                            Oid = (int)reader["OID"]
                        },
                        Erro = null,
                        Status = StatusOperacao.SUCESSO
                    };
                }
            }
        }
    }

    private string _ObterSqlConsulta(ObterFilialPorCodigoInput input)
    {

        return $@"SELECT OID, NOME, FILIAL FROM FILIALCAD WHERE 
        OID IN (
                SELECT RUTILIZADO FROM UTILIZACAO 
                WHERE RITEM = {input.UsuarioOid}
                )
        AND FILIAL = @codigo";
    }
}
