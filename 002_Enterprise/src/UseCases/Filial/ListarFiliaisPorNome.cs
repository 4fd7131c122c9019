/*
 * Lists the branches a user may use, optionally narrowed to names containing a given text, ordered
 * by name. Executar defaults a null input, requires a positive UsuarioOid, and on failure wraps
 * the pipeline's message into error E000A. _ContinuarAposValidacoes runs the SQL from
 * _ObterSqlConsulta on a fresh SqlConnection and maps each row to FilialPorNomeOutPut. The name
 * filter and its @Nome parameter are added together, and only when Nome is non-empty.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Filial;

public class ListarFiliaisPorNome
{
    public ResultadoOperacao<ListarFiliaisPorNomeOutput> Executar(FilialPorNomeInput input, EnterpriseDBContext dbContext)
    {
        input = input ?? new FilialPorNomeInput();
        ResultadoValidacao<FilialPorNomeInput> resultadoValidacao = _ExecutarValidacoes(input, dbContext);
        return resultadoValidacao.DadosValidos ? _ContinuarAposValidacoes(input, dbContext)
            : new ResultadoOperacao<ListarFiliaisPorNomeOutput>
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

    public ResultadoValidacao<FilialPorNomeInput> _ExecutarValidacoes(FilialPorNomeInput input, EnterpriseDBContext dbContext)
    {
        // Only the user is required; a null or empty Nome passes and means no name filter.
        return new PipelineValidacoes<FilialPorNomeInput>(input).Adicionar(p => p.UsuarioOid > 0,
        "O usuário deve ser informado.").Executar();
    }

    public ResultadoOperacao<ListarFiliaisPorNomeOutput> _ContinuarAposValidacoes(FilialPorNomeInput input, EnterpriseDBContext dbContext)
    {
        using SqlConnection sqlConnection = new(dbContext.Database.GetDbConnection().ConnectionString);

        sqlConnection.Open();

        string sql = _ObterSqlConsulta(input);

        using SqlCommand cmd = new(sql, sqlConnection);
        // The parameter is added under the same condition that puts @Nome into the SQL, so the
        // command never references an undeclared parameter.
        if (!string.IsNullOrEmpty(input.Nome))
        {
            cmd.Parameters.AddWithValue("@Nome", input.Nome);
        }
        using SqlDataReader reader = cmd.ExecuteReader();
        List<FilialPorNomeOutPut> filiais = new();

        while (reader.Read())
        {
            // As in the per-state listing, a NULL NOME throws InvalidCastException while a NULL
            // FILIAL becomes null.
            filiais.Add(
                new()
                {
                    Nome = (String)reader["NOME"],
                    Codigo = reader["FILIAL"] as String,
                    Oid = (int)reader["OID"]
                });
        }

        // An empty result set yields SUCESSO with an empty Filiais list.
        return new ResultadoOperacao<ListarFiliaisPorNomeOutput>
        {
            Resultado = new()
            {
                Filiais = (from t in filiais
                           select new FilialPorNomeOutPut { Nome = t.Nome, Codigo = t.Codigo, Oid = t.Oid }).ToList()
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }

    private string _ObterSqlConsulta(FilialPorNomeInput input)
    {
        // For example, Nome "Centro" appends AND NOME LIKE '%' + @Nome + '%', which matches any
        // name containing Centro. With Nome null or empty, nothing is appended and every branch
        // linked to the user is returned.
        string complemento = !string.IsNullOrEmpty(input.Nome) ? " AND NOME LIKE '%' + @Nome + '%'" : "";

        // The user's allowed branches come from UTILIZACAO, where RITEM is the user and RUTILIZADO
        // the branch; UsuarioOid is an int, so it is interpolated into the text directly.
        string sql = $@"SELECT OID, NOME, FILIAL FROM FILIALCAD WHERE 
        OID IN
            (
                SELECT RUTILIZADO FROM UTILIZACAO 
                WHERE RITEM = {input.UsuarioOid}
            ) {complemento} ORDER BY NOME";

        return sql;
    }
}

public record FilialPorNomeInput
{
    public string Nome //Nome da filial a ser buscado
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

public record ListarFiliaisPorNomeOutput
{
    public List<FilialPorNomeOutPut> Filiais { get; set; } //Lista das filiais consultadas
}

public record FilialPorNomeOutPut
{
    public string Codigo { get; set; } //Codigo da filial
    public string Nome { get; set; } //Nome da filial
    public int Oid { get; set; } //Identificador da fillial
}
