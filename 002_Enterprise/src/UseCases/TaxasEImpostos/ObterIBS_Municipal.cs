/*
 * Fetches one row of ALIQUOTA_IBS_Municipal by ID, together with the municipality name and the
 * name of the last updater, and returns it inside a ResultadoOperacao. Executar validates through
 * PipelineValidacoes and calls _ContinuarAposValidacoes only if validation passes. Validation and
 * result building share the _ObterImpostoMunicipal delegate, which runs _ObterSqlConsulta and maps
 * the first row. Validation failures become code E000A, and ObterResultadoOperacaoParaExcecao
 * turns exceptions into results.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.TaxaseImpostos;

public record ObterIBS_MunicipalInput()
{
    public int Id { get; set; }
}

public record ObterIBS_MunicipalOutput()
{
    public int ID { get; set; }
    public int MunicipioOid { get; set; }
    public string MunicipioNome { get; set; }
    public decimal PercentualIBS { get; set; }
    public decimal PercentualVariacaoAliqReferencia { get; set; }
    public DateTime DataInicioVigencia { get; set; }
    public DateTime DataFimVigencia { get; set; }
    public DateTime? AtualizadoEm { get; set; }
    public int? AtualizadoPorOid { get; set; }
    public string AtualizadoPorNome { get; set; }
}

public class ObterIBS_Municipal
{
    /// <summary>
    /// Replacing a null input with a default record gives Id 0, so the first rule rejects it with
    /// an E000A error result.
    /// </summary>
    public ResultadoOperacao<ObterIBS_MunicipalOutput> Executar(ObterIBS_MunicipalInput filtros, DB.EnterpriseDBContext dbContext)
    {
        try
        {
            // Inicializando parâmetros obrigatórios se forem nulos
            filtros = filtros ?? new ObterIBS_MunicipalInput();

            ResultadoValidacao<ObterIBS_MunicipalInput> validacoes = _ExecutarValidacoes(filtros, dbContext);
            if (validacoes.DadosValidos)
            {
                return _ContinuarAposValidacoes(filtros, dbContext);
            }
            else
            {
                return new ResultadoOperacao<ObterIBS_MunicipalOutput>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validacoes.Mensagem } })
                    }
                };
            }
        }
        catch (Exception ex)
        {
            return Utils.ObterResultadoOperacaoParaExcecao<ObterIBS_MunicipalOutput>.Obter(ex);
        }
    }

    /// <summary>
    /// The lookup runs in the second and third rules and again in _ContinuarAposValidacoes, so the
    /// delegate is called up to three times per request. Messages interpolate filtros.Id when the
    /// pipeline is built; for Id 42 with no row the text is "Imposto id 42 não encontrado na base
    /// de dados".
    /// </summary>
    public ResultadoValidacao<ObterIBS_MunicipalInput> _ExecutarValidacoes(ObterIBS_MunicipalInput filtros, DB.EnterpriseDBContext dbContext)
    {
        var validacoes = new PipelineValidacoes<ObterIBS_MunicipalInput>(filtros)
            .Adicionar(r => (r != null) && (r.Id > 0), "ID não pode ser nulo ou zero")
            .Adicionar(r => _ObterImpostoMunicipal(r.Id, dbContext) != null, $"Imposto id {filtros.Id} não encontrado na base de dados")
            .Adicionar(r => _ObterImpostoMunicipal(r.Id, dbContext).ID == r.Id, $"Falha ao consultar o imposto id {filtros.Id} na base de dados");

        return validacoes.Executar();
    }

    private ResultadoOperacao<ObterIBS_MunicipalOutput> _ContinuarAposValidacoes(ObterIBS_MunicipalInput input, DB.EnterpriseDBContext dbContext)
    {
        // Reached only when DadosValidos is true; the record from the delegate becomes Resultado
        // with status SUCESSO.
        var impostoMunicipal = _ObterImpostoMunicipal(input.Id, dbContext);

        // Ajustando o resultado da operação
        var resultado = new ResultadoOperacao<ObterIBS_MunicipalOutput>()
        {
            Resultado = impostoMunicipal,
            Status = StatusOperacao.SUCESSO
        };

        return resultado;
    }

    private static string _ObterSqlConsulta(int id)
    {
        // ITEM is joined twice. U gives the updater and falls back to a fixed OID when
        // AtualizadoPor is null; M gives the municipality via OIDCidade, with RTRIM removing
        // trailing spaces from its name. Both are LEFT JOINs, so a missing ITEM row leaves the
        // name column null rather than dropping the tax row. Null vigência dates become 1900-01-01
        // and 4000-01-01.
        string sql = $@"SELECT NA.ID, NA.OIDCidade, NA.pIBS, NA.pVariacaoAliqReferencia, ISNULL(NA.DtInicioVigencia, '1900-01-01T00:00:00') DtInicioVigencia,
            ISNULL(NA.DtFimVigencia, '4000-01-01T00:00:00') DtFimVigencia, NA.AtualizadoEm, NA.AtualizadoPor, U.Nome AtualizadoPorNome, RTRIM(M.Nome) MunicipioNome
            FROM ALIQUOTA_IBS_Municipal NA
            LEFT JOIN ITEM U WITH(NOLOCK) ON U.OID = ISNULL(NA.AtualizadoPor, 7)
            LEFT JOIN ITEM M WITH(NOLOCK) ON M.OID = NA.OIDCidade
            WHERE NA.ID = {id}";

        return sql;
    }

    /// <summary>
    /// Memoize-wrapped loader stored per instance; OIDCidade is read as a non-nullable int through
    /// GetValue.
    /// </summary>
    Func<int /*impostoOID*/, EnterpriseDBContext, ObterIBS_MunicipalOutput> _ObterImpostoMunicipal = new Enterprise.Utils.Memoize<int, EnterpriseDBContext, ObterIBS_MunicipalOutput>((int impostoOID, EnterpriseDBContext dbContext) =>
    {
        using (var reader = ExecutarSQL.RetornarDataReaderMU(_ObterSqlConsulta(impostoOID), dbContext))
        {
            if (reader.Read())
            {
                return new ()
                {
                    ID = reader.GetValue<int>("ID"),
                    MunicipioOid = reader.GetValue<int>("OIDCidade"),
                    MunicipioNome = reader.GetString("MunicipioNome"),
                    PercentualIBS = reader.GetValue<decimal>("pIBS"),
                    PercentualVariacaoAliqReferencia = reader.GetValue<decimal>("pVariacaoAliqReferencia"),
                    DataInicioVigencia = reader.GetValue<DateTime>("DtInicioVigencia"),
                    DataFimVigencia = reader.GetValue<DateTime>("DtFimVigencia"),
                    AtualizadoEm = reader.GetNullableValue<DateTime>("AtualizadoEm"),
                    AtualizadoPorOid = reader.GetNullableValue<int>("AtualizadoPor"),
                    AtualizadoPorNome = reader.GetString("AtualizadoPorNome")
                };
            }

            reader.Dispose();

            // Returns null when the query finds no row, which the second rule reports as not
            // found.
            return null;
        }
    });
}
