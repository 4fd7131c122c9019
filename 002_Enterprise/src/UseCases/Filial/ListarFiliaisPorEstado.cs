/*
 * Lists the branches (FILIALCAD rows) that a user may use and whose address lies in a given state,
 * ordered by branch code. Executar replaces a null input with an empty one and runs the validation
 * pipeline. If validation fails, it wraps the pipeline's message into error E000A. Otherwise
 * _ContinuarAposValidacoes opens its own SqlConnection from the EF context's connection string,
 * runs the SQL built by _ObterSqlConsulta with the state sigla as a parameter, and maps each row
 * to FilialPorEstadoOutPut.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Filial;

public class ListarFiliaisPorEstado
{
    public ResultadoOperacao<ListarFiliaisPorEstadoOutput> Executar(FilialPorEstadoInput input, EnterpriseDBContext dbContext)
    {
        // A null input becomes an empty record, so the validation rules report the missing fields
        // instead of a NullReferenceException being thrown.
        input = input ?? new FilialPorEstadoInput();
        ResultadoValidacao<FilialPorEstadoInput> resultadoValidacao = _ExecutarValidacoes(input, dbContext);
        return resultadoValidacao.DadosValidos ? _ContinuarAposValidacoes(input, dbContext)
            : new ResultadoOperacao<ListarFiliaisPorEstadoOutput>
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
    }

    public ResultadoValidacao<FilialPorEstadoInput> _ExecutarValidacoes(FilialPorEstadoInput input, EnterpriseDBContext dbContext)
    {
        // UsuarioOid must be positive and SiglaEstado non-empty, so an empty input (UsuarioOid 0,
        // SiglaEstado null) fails both rules.
        return new PipelineValidacoes<FilialPorEstadoInput>(input).Adicionar(p => p.UsuarioOid > 0,
        "O usuário deve ser informado.")
        .Adicionar(p => !string.IsNullOrEmpty(p.SiglaEstado),
        "Informe a sigla do estado para a consulta").Executar();
    }

    public ResultadoOperacao<ListarFiliaisPorEstadoOutput> _ContinuarAposValidacoes(FilialPorEstadoInput input, EnterpriseDBContext dbContext)
    {
        using SqlConnection sqlConnection = new(dbContext.Database.GetDbConnection().ConnectionString);

        // The connection is separate from the context's own and is disposed by the using
        // declaration when the method returns.
        sqlConnection.Open();

        string sql = _ObterSqlConsulta(input);

        using SqlCommand cmd = new(sql, sqlConnection);
        // Only the sigla is passed as a parameter; UsuarioOid, being an int, is written into the
        // SQL text by _ObterSqlConsulta.
        cmd.Parameters.AddWithValue("@SiglaEstado", input.SiglaEstado);
        using SqlDataReader reader = cmd.ExecuteReader();
        List<FilialPorEstadoOutPut> filiais = new();

        while (reader.Read())
        {
            // NOME is cast directly, so a NULL name throws InvalidCastException; FILIAL uses as,
            // so a NULL code becomes null.
            filiais.Add(
                new()
                {
                    Nome = (String)reader["NOME"],
                    Codigo = reader["FILIAL"] as String,
                    Oid = (int)reader["OID"]
                });
        }

        // The rows are copied into new records and returned with SUCESSO; when no row matches,
        // Filiais is an empty list, not an error.
        return new ResultadoOperacao<ListarFiliaisPorEstadoOutput>
        {
            Resultado = new()
            {
                Filiais = (from t in filiais
                           select new FilialPorEstadoOutPut { Nome = t.Nome, Codigo = t.Codigo, Oid = t.Oid }).ToList()
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }

    private string _ObterSqlConsulta(FilialPorEstadoInput input)
    {
        // The innermost query takes the branch OIDs linked to the user in UTILIZACAO (RITEM is the
        // user, RUTILIZADO the branch). The middle query keeps the addresses of those branches
        // that are classified under category 1068 and whose city's province has the given sigla.
        // The outer query returns those branches ordered by FILIAL.
        string sql = $"SELECT OID, NOME, FILIAL FROM FILIALCAD WHERE " +
        $"OID IN (" +
                    $"SELECT EN.RITEM FROM ENDERECO_R EN " +
                    $"JOIN CIDADE_R CI ON EN.RCIDADE = CI.OID " +
                    $"JOIN PROVINCIA_R PR ON CI.RPROVINCIA = PR.OID " +
                    $"WHERE EN.RITEM " +
                    $"IN (" +
                            $"SELECT OID FROM FILIALCAD " +
                            $"WHERE OID IN " +
                                $"(" +
                                    $"SELECT RUTILIZADO FROM UTILIZACAO " +
                                    $"WHERE RITEM = {input.UsuarioOid}" +
                                $")" +
                        $") " +
                    $"AND EN.OID IN (SELECT RITEM FROM CLASSIFICACAO WHERE RCATEGORIA = 1068)" +
                    $"AND UPPER(PR.SIGLA) = @SiglaEstado" +
                $") ORDER BY FILIAL";
        return sql;
    }
}

public record FilialPorEstadoInput
{
    public string SiglaEstado //Sigla do estado que se deseja para selecionar as filiais
    {
        get;
        set;
    }
    public int UsuarioOid //Identificador do usuario para realizar a busca de filiais a partir das filiais permitidas a ele
    {
        get;
        set;
    }
}

public record ListarFiliaisPorEstadoOutput
{
    public List<FilialPorEstadoOutPut> Filiais { get; set; } //Lista de filiais retornadas pela busca de acordo com os parametros da input
}

public record FilialPorEstadoOutPut
{
    public string Codigo { get; set; } //Codigo da filial
    public string Nome { get; set; } //Nome da filial
    public int Oid { get; set; } //Identificador da filial
}
