/*
 * Lists branches linked to an integrating branch through the ADITIVO entry with definition 31591,
 * and returns each branch with the OID, code and name of its integrating branch. The filters come
 * from the input: explicit branch OIDs first, else branch codes, else user access and company.
 * Executar only checks that the input exists and then runs a single query.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Filial;
public class ListarFiliaisIntegradasEstoqueMulti
{
    public ResultadoOperacao<ListarFiliaisIntegradasEstoqueMultiOutput> Executar(ListarFiliaisIntegradasEstoqueMultiInput input, EnterpriseDBContext dbContext)
    {
        // Because null becomes an empty record, the only validation rule always passes and
        // Executar always reaches the query.
        input = input ?? new();
        var validacoes = _ExecutarValidacoes(input, dbContext);
        return validacoes.DadosValidos
            ? _ContinuarAposValidacoes(input, dbContext)
            : new()
            {
                Resultado = null,
                Status = StatusOperacao.ERRO,
                Erro = new()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", validacoes.Mensagem } })
                }
            };
    }

    public ResultadoValidacao<ListarFiliaisIntegradasEstoqueMultiInput> _ExecutarValidacoes(ListarFiliaisIntegradasEstoqueMultiInput input, EnterpriseDBContext dbContext)
    {
        return new PipelineValidacoes<ListarFiliaisIntegradasEstoqueMultiInput>(input)
                    .Adicionar(p => p != null, "O input deve ser informado.")
                    .Executar();
    }

    private Func<(string filialCodigo, EnterpriseDBContext dbContext), int> _ObterOidFilialPeloCodigo =
        new MemoizeOneArgument<(string filialCodigo, EnterpriseDBContext dbContext), int>(
            input => ExecutarSQL.ObterColuna<int>("OID", "FILIALCAD", "FILIAL", input.filialCodigo, input.dbContext))
            .Memoize();

    public ResultadoOperacao<ListarFiliaisIntegradasEstoqueMultiOutput> _ContinuarAposValidacoes(ListarFiliaisIntegradasEstoqueMultiInput input, EnterpriseDBContext dbContext)
    {
        string where = "";

        // The filters are exclusive by priority: a non-empty OID array wins and the code array is
        // then ignored. The user and company filters apply only when both arrays are null or
        // empty.
        if (input.FilialOid?.Length > 0)
        {
            where += " AND " + SqlHelper.ToSqlWhereIn("F.OID", input.FilialOid.ToArray());
        }
        else if (input.FilialCodigo?.Length > 0)
        {
            where += " AND " + SqlHelper.ToSqlWhereIn("F.FILIAL", input.FilialCodigo.ToArray());
        }
        else
        {
            // A user OID that is zero, negative or 7 adds no access filter; otherwise only
            // branches the user has UTILIZACAO rows for remain. For example, UsuarioOid 12 with
            // EmpresaOid 3 adds just the user subquery, since 3 is not above 7.
            if (input.UsuarioOid > 0 && input.UsuarioOid != 7)
            {
                where += $" AND F.OID IN (SELECT U.RUTILIZADO FROM UTILIZACAO U (NOLOCK) JOIN FILIALCAD F2 (NOLOCK) ON U.RUTILIZADO = F2.OID \r\n                WHERE U.RITEM = {input.UsuarioOid} AND U.RITEM > 0 AND U.RITEM <> 7)";
            }

            // The company filter is skipped for OIDs of 7 or less; with no filter at all, every
            // branch carrying the ADITIVO entry is listed.
            if (input.EmpresaOid > 7)
            {
                where += $" AND F.OIDEMPRESA = {input.EmpresaOid}";
            }
        }

        // FI is the branch whose OID, cast to text, equals the ADITIVO value; the inner join drops
        // branches whose value matches no FILIALCAD row. NOLOCK reads without taking shared locks
        // in SQL Server.
        string sql = @$"SELECT F.FILIAL FILIAL, F.OID, F.NOME,
                    FI.OID OIDAGRUPADORA, FI.FILIAL CODIGOAGRUPADORA, FI.NOME NOMEAGRUPADORA 
                FROM FILIALCAD F (NOLOCK)
                     JOIN ADITIVO A (NOLOCK) ON A.RITEM = F.OID 
                     JOIN FILIALCAD FI (NOLOCK) ON CAST(FI.OID AS VARCHAR) = A.SVALOR
                WHERE A.RDEFINICAO = 31591 {where}
                ORDER BY FILIAL";

        List<FilialIntegradaEstoqueMultiOutPut> filiais = ExecutarSQL.Dict(sql, dbContext).Select(row => new FilialIntegradaEstoqueMultiOutPut
        {
            Oid = Convert.ToInt32(row["OID"]),
            Codigo = row["FILIAL"]?.ToString()?.Trim(),
            Nome = row["NOME"]?.ToString()?.Trim(),
            OidFilialIntegradora = Convert.ToInt32(row["OIDAGRUPADORA"]),
            CodigoFilialIntegradora = row["CODIGOAGRUPADORA"]?.ToString()?.Trim(),
            NomeFilialIntegradora = row["NOMEAGRUPADORA"]?.ToString()?.Trim(),
        }).ToList();

        return new()
        {
            Resultado = new()
            {
                Filiais = filiais
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO,
        };
    }

    private record IntegracaoEstoqueFilial
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public int Oid { get; set; }
        public int OidFilialIntegradora { get; set; }
    }
}
