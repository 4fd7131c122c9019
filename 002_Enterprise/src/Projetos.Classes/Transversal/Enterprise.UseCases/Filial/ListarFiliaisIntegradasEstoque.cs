/*
 * Lists the branches that point to one given branch through the ADITIVO entry with definition
 * 31591; the given branch is identified by OID or by code. Executar validates first, turning a
 * code into an OID and writing it back into the input, then runs one query and maps each row to
 * code, name and OID. When validation fails, the result has status ERRO and error code E000A.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Filial;
public class ListarFiliaisIntegradasEstoque
{
    public ResultadoOperacao<ListarFiliaisIntegradasEstoqueOutput> Executar(ListarFiliaisIntegradasEstoqueInput input, EnterpriseDBContext dbContext)
    {
        // A null input becomes an empty record, so the non-null rule below cannot fail, and an
        // empty input is rejected by the OID-or-code rule instead.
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
                    Mensagem = new ObterMensagemErro().Executar("E000A", new(){ {"%mensagem", validacoes.Mensagem} })
                }
            };
    }

    public ResultadoValidacao<ListarFiliaisIntegradasEstoqueInput> _ExecutarValidacoes(ListarFiliaisIntegradasEstoqueInput input, EnterpriseDBContext dbContext)
    {
        // An OID of 7 or less counts as not informed. When a code is given in that case, the OID
        // looked up for it overwrites input.FilialOid; for example, OID 0 with code "01" becomes
        // whatever OID FILIALCAD holds for "01". An OID above 7 is kept even when a code is also
        // sent.
        if (input != null && input.FilialOid <= 7 && !String.IsNullOrWhiteSpace(input.FilialCodigo))
        {
            input.FilialOid = _ObterOidFilialPeloCodigo((input.FilialCodigo, dbContext));
        }

        return new PipelineValidacoes<ListarFiliaisIntegradasEstoqueInput>(input)
            .Adicionar(p => p != null, "O input deve ser informado.")
            .Adicionar(p => !String.IsNullOrWhiteSpace(p.FilialCodigo) || p.FilialOid > 7, "Informe o OID ou o Código da Filial")
            .Adicionar(p => String.IsNullOrWhiteSpace(p.FilialCodigo) ? true : _ObterOidFilialPeloCodigo((p.FilialCodigo, dbContext)) > 7, "O código da filial não foi encontrado.")
            .Executar();
    }

    /// <summary>
    /// Asks ExecutarSQL.ObterColuna for the OID column of FILIALCAD, keyed by FILIAL and the code,
    /// and wraps the call in MemoizeOneArgument over the code and context pair.
    /// </summary>
    private Func<(string filialCodigo, EnterpriseDBContext dbContext) , int> _ObterOidFilialPeloCodigo =
        new MemoizeOneArgument<(string filialCodigo, EnterpriseDBContext dbContext), int>(
            input => ExecutarSQL.ObterColuna<int>("OID", "FILIALCAD", "FILIAL", input.filialCodigo, input.dbContext))
            .Memoize();

    public ResultadoOperacao<ListarFiliaisIntegradasEstoqueOutput> _ContinuarAposValidacoes(ListarFiliaisIntegradasEstoqueInput input, EnterpriseDBContext dbContext)
    {
        // Keeps branches whose ADITIVO text value equals the requested OID and leaves out that
        // branch itself; with no matches the result is an empty list with status SUCESSO.
        string sql = @$"SELECT F.FILIAL, F.OID, F.NOME, A.SVALOR AS VALOR
                FROM FILIALCAD F
                     JOIN ADITIVO A ON A.RITEM = F.OID AND A.RDEFINICAO = 31591
                WHERE F.OID != {input.FilialOid}
                AND A.SVALOR = '{input.FilialOid}'
                ORDER BY F.FILIAL";

        List<FilialIntegradaEstoqueOutPut> filiais = ExecutarSQL.Dict(sql, dbContext).Select(row => new FilialIntegradaEstoqueOutPut
        {
            Oid = Convert.ToInt32(row["OID"]),
            Codigo = row["FILIAL"]?.ToString()?.Trim(),
            Nome = row["NOME"]?.ToString()?.Trim(),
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
}

public record ListarFiliaisIntegradasEstoqueInput
{
    public int FilialOid { get; set; }
    public string FilialCodigo { get; set; }
}

public record ListarFiliaisIntegradasEstoqueOutput
{
    public List<FilialIntegradaEstoqueOutPut> Filiais { get; set; }
}

public record FilialIntegradaEstoqueOutPut
{
    public string Codigo { get; set; }
    public string Nome { get; set; }
    public int Oid { get; set; }
}
