/*
 * Lists state IBS rates filtered by state code and by ranges on the start and end of validity.
 * Executar replaces a null filter with an empty one and runs the validation pipeline. Only if the
 * checks pass does it build a SQL query from the filters, read each row into an IBS_EstadualOutput
 * and return the list as success. A failed check becomes an E000A error carrying the pipeline
 * message, and any exception is converted by ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Models;

namespace Enterprise.UseCases.TaxaseImpostos;

/// <summary>
/// A date bound left at DateTime.MinValue is not applied, and a null UF means no state filter.
/// </summary>
public record ListarIBS_EstadualInput
{
    public string UF {get; set;}
    public DateTime DataInicioVigenciaDe {get; set;}
    public DateTime DataInicioVigenciaAte {get; set;}
    public DateTime DataFimVigenciaDe {get; set;}
    public DateTime DataFimVigenciaAte {get; set;}
}

public class ListarIBS_Estadual
{
    public ResultadoOperacao<ListarIBS_EstadualOutput> Executar(ListarIBS_EstadualInput filtros, EnterpriseDBContext dbContext)
    {
        try
        {            
            // An empty input has UF null and every date at MinValue, so a null filter lists every
            // row.
            filtros = filtros ?? new ListarIBS_EstadualInput();

            ResultadoValidacao<ListarIBS_EstadualInput> resultadoValidado = _ExecutarValidacoes(filtros, dbContext);
            return resultadoValidado.DadosValidos ? _ContinuarAposValidacoes(filtros, dbContext) : new ResultadoOperacao<ListarIBS_EstadualOutput>()
            {
                Resultado = null,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema()
                {
                    CodigoErro = "E000A", 
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>(){["%mensagem"] = resultadoValidado.Mensagem})
                }
            };
        }
        catch(Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<ListarIBS_EstadualOutput>.Obter(ex);
        }
    }

    public ResultadoValidacao<ListarIBS_EstadualInput> _ExecutarValidacoes(ListarIBS_EstadualInput filtros, EnterpriseDBContext dbContext)
    {
        // Each date rule passes when either end of its pair is unset, so a range is only checked
        // when both ends are given; a DataInicioVigenciaDe later than DataInicioVigenciaAte fails,
        // while a lone De passes.
        var _pipe = new PipelineValidacoes<ListarIBS_EstadualInput>(filtros)
                                .Adicionar(r => r.UF == null || _ObterUF(r.UF, dbContext) != null, "UF não encontrada na base de dados")
                                .Adicionar(r => r.DataInicioVigenciaDe == DateTime.MinValue || r.DataInicioVigenciaAte == DateTime.MinValue || r.DataInicioVigenciaDe <= r.DataInicioVigenciaAte, "Data final para filtrar início da vigência deve ser maior ou igual a inicial")
                                .Adicionar(r => r.DataFimVigenciaDe == DateTime.MinValue || r.DataFimVigenciaAte == DateTime.MinValue || r.DataFimVigenciaDe <= r.DataFimVigenciaAte, "Data final para filtrar final da vigência deve ser maior ou igual a inicial")
                                ;
        return _pipe.Executar();
    }

    private ResultadoOperacao<ListarIBS_EstadualOutput> _ContinuarAposValidacoes(ListarIBS_EstadualInput input, EnterpriseDBContext dbContext)
    {
        var aliquotasApura = _ObterNoBanco(dbContext, input);

        return new ResultadoOperacao<ListarIBS_EstadualOutput>()
        {
            Resultado = new ListarIBS_EstadualOutput(){Aliquotas_IBS_Estadual = aliquotasApura},
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }
    
    private string _ObterSqlConsulta(ListarIBS_EstadualInput input)
    {
        // Missing start dates are read as a far-past value and missing end dates as a far-future
        // one, both in the selected columns and in every filter below. So a row with no end date
        // matches any DataFimVigenciaDe but fails any DataFimVigenciaAte.
        var _sql = @"SELECT NA.ID, NA.UF, NA.pIBS, NA.pVariacaoAliqReferencia, ISNULL(NA.DtInicioVigencia, '1900-01-01T00:00:00') DtInicioVigencia, 
                ISNULL(NA.DtFimVigencia, '4000-01-01T00:00:00') DtFimVigencia, NA.AtualizadoEm, NA.AtualizadoPor, U.Nome AtualizadoPorNome
            FROM ALIQUOTA_IBS_ESTADUAL NA
            LEFT JOIN ITEM U WITH(NOLOCK) ON U.OID = ISNULL(NA.AtualizadoPor, 7)
            WHERE 1=1 ";

        // The UF value is concatenated into the query text, with single quotes doubled so the
        // value stays inside its string literal.
        _sql += input.UF != null ? $" AND NA.UF = '{input.UF.Replace("'", "''")}' " : "";

        // Bounds are written as yyyy-MM-dd, so the time part of each filter date is dropped.
        _sql += input.DataInicioVigenciaDe != DateTime.MinValue ? $" AND ISNULL(NA.DtInicioVigencia, '1900-01-01T00:00:00') >= '{input.DataInicioVigenciaDe:yyyy-MM-dd}' " : "";
        _sql += input.DataInicioVigenciaAte != DateTime.MinValue ? $" AND ISNULL(NA.DtInicioVigencia, '1900-01-01T00:00:00') <= '{input.DataInicioVigenciaAte:yyyy-MM-dd}' " : "";

        _sql += input.DataFimVigenciaDe != DateTime.MinValue ? $" AND ISNULL(NA.DtFimVigencia, '4000-01-01T00:00:00') >= '{input.DataFimVigenciaDe:yyyy-MM-dd}' " : "";
        _sql += input.DataFimVigenciaAte != DateTime.MinValue ? $" AND ISNULL(NA.DtFimVigencia, '4000-01-01T00:00:00') <= '{input.DataFimVigenciaAte:yyyy-MM-dd}' " : "";

        // Latest start comes first; ties go to the latest end, which puts open-ended rows ahead.
        _sql += " ORDER BY ISNULL(NA.DtInicioVigencia, '1900-01-01T00:00:00') DESC, ISNULL(NA.DtFimVigencia, '4000-01-01T00:00:00') DESC";

        return _sql;
    }

    private List<IBS_EstadualOutput> _ObterNoBanco(EnterpriseDBContext dbContext, ListarIBS_EstadualInput input)
    {   
        // Fields are read by column alias, so the names below must match the aliases in
        // _ObterSqlConsulta.
        using(var reader = ExecutarSQL.RetornarDataReaderMU(_ObterSqlConsulta(input), dbContext, null, false))
        {
            var aliquotaIBSEstadual = new List<IBS_EstadualOutput>();
            while (reader.Read())
            {
                // Both validity dates are read as non-null because the query substitutes defaults
                // for them, while AtualizadoEm and AtualizadoPor stay nullable.
                aliquotaIBSEstadual.Add(new IBS_EstadualOutput()
                {
                    ID = reader.GetValue<int>("ID"),
                    UF = reader.GetString("UF"),
                    PercentualIBS = reader.GetValue<decimal>("pIBS"),
                    PercentualVariacaoAliqReferencia = reader.GetValue<decimal>("pVariacaoAliqReferencia"),
                    DataInicioVigencia = reader.GetValue<DateTime>("DtInicioVigencia"),
                    DataFimVigencia = reader.GetValue<DateTime>("DtFimVigencia"),
                    AtualizadoEm = reader.GetNullableValue<DateTime>("AtualizadoEm"),
                    AtualizadoPorOid = reader.GetNullableValue<int>("AtualizadoPor"),
                    AtualizadoPorNome = reader.GetString("AtualizadoPorNome")
                });
            }
            reader.Dispose();
            return aliquotaIBSEstadual;
        }
    }

    /// <summary>
    /// Wraps the lookup of a Provincia by Sigla in Memoize and keeps the resulting delegate in a
    /// per-instance field. When no Provincia has that Sigla, FirstOrDefault yields null, which the
    /// UF rule reports as not found.
    /// </summary>
    private Func<string, EnterpriseDBContext, Provincia> _ObterUF = new Memoize<string, EnterpriseDBContext, Provincia>((sigla, dbContext) => 
        {
            var uf = dbContext.Provincias.Where(x => x.Sigla == sigla).FirstOrDefault();
            EnterpriseDBContextExtensions.DisposeEntity(dbContext, uf);
            return uf;
        })._();
}
