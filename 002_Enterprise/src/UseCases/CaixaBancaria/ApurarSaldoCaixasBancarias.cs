/*
 * Computes one balance per bank cash account by summing signed financial-fact values in a single
 * grouped SQL query. Executar hands a validation delegate and a query delegate to
 * ExecutarParaObterResultadoOperacao. The validation rejects setting both date-filter flags and
 * requires at least one period bound, with the start not after the end. _MontarSelect builds the
 * fixed joins and filters, chooses the date column the period applies to and adds the optional
 * id-list filters. _BuscarNoBanco runs that query and maps each row to an Oid/Saldo record.
 */
using Enterprise.DB;
using Enterprise.UseCases.Filial;
using Enterprise.Utils;
using Enterprise.Validacoes;
using GalraRo.Core;

namespace Enterprise.UseCases.CaixaBancaria;

public class ApurarSaldoCaixasBancarias
{
    public ResultadoOperacao<List<ApurarSaldoCaixasBancariasOutput>> Executar(ApurarSaldoCaixasBancariasInput input, EnterpriseDBContext dbContext)
    {
        return ExecutarParaObterResultadoOperacao.Executar(
            input, 
            _ => _ExecutarValidacoes(input, dbContext), 
            _ => _BuscarNoBanco(input, dbContext)
        );
    }
    
    private ResultadoValidacao<bool> _ExecutarValidacoes(ApurarSaldoCaixasBancariasInput input, EnterpriseDBContext dbContext)
    {
        return new PipelineValidacoes<bool>(true)
            .Adicionar(_ => input != null,"Input não foi informado.")
            .Adicionar(_ => !input.FiltrarPorDisponibilidade || !input.FiltrarPorConciliacao, "FiltrarPorDisponibilidade e FiltrarPorConciliacao não podem ser definidos juntos.")
            .Adicionar(_ => input.DataInicial?.PossuiValor() == true ||  input.DataFinal?.PossuiValor() == true, "O período não foi informado.")
            .Adicionar(_ => Validadores.ValidarPeriodo(input?.DataInicial, input?.DataFinal), "Data inicial não pode ser maior que a data final.")
            .Executar();
    }

    public List<ApurarSaldoCaixasBancariasOutput> _BuscarNoBanco(ApurarSaldoCaixasBancariasInput input, EnterpriseDBContext dbContext)
    {
        SqlQueryBuilder sql = new SqlQueryBuilder();
        
        _MontarSelect(input, sql);
        
        List<ApurarSaldoCaixasBancariasOutput> fatosFinanceiros = sql.BuscarDados<ApurarSaldoCaixasBancariasOutput>(dbContext);
        
        return fatosFinanceiros;
    }

    public void _MontarSelect(ApurarSaldoCaixasBancariasInput input, SqlQueryBuilder sql)
    {
        // Saldo is SUM(VALOR*SINAL) per RFONTEPAGADORA, so the sign decides each row's
        // contribution; rows of 100 with sign 1 and 30 with sign -1 give 70. The LEFT JOIN lets FI
        // resolve to U.RUTILIZADO when a UTILIZACAO row exists and to the account's CB.RITEM
        // otherwise, so the FI.OID filter works in both cases.
        sql.AddSelect(@"SELECT FF.RFONTEPAGADORA AS Oid, SUM(FF.VALOR*FF.SINAL) AS Saldo ")
            .AddFrom(@"FROM FATOFINANCEIRO_R FF (NOLOCK) ")
            .AddFrom(@" JOIN CAIXABANCARIA_R CB (NOLOCK) ON CB.OID = FF.RFONTEPAGADORA ")
            .AddFrom(@" LEFT JOIN UTILIZACAO U (NOLOCK) ON U.RITEM = FF.OID ")
            .AddFrom(@" JOIN FILIALCAD FI (NOLOCK) ON FI.OID = ISNULL(U.RUTILIZADO, CB.RITEM) ")
            .AddWhere(@"WHERE FF.OID > 7 ")
            .AddWhere(@"AND FF.SITUACAO = 1 ")
            .AddWhere(@"AND FF.EMISSAO < 4 ")
            .AddGroupBy(@"GROUP BY FF.RFONTEPAGADORA ");
        
        // Disponibilidade is checked first, conciliação second, and FF.DATA is the default when
        // neither flag is set; validation has already rejected both flags being true.
        string campoData = input.FiltrarPorDisponibilidade ? "FF.DISPONIBILIDADE" : input.FiltrarPorConciliacao ? "FF.DATACONCILIADO" : "FF.DATA";
        sql.AddWhereCondicaoPeriodo(campoData, input.DataInicial, input.DataFinal);
        
        // These filters use the FF and FI aliases declared in the FROM clauses above, so renaming
        // an alias there means changing these column names too.
        sql.AddWhereCondicao("FF.RFONTEPAGADORA", input.CaixaBancariaOid);
        sql.AddWhereCondicao("FF.RTPO", input.TpOOid);
        sql.AddWhereCondicao("FI.OID", input.FilialOid);
    }
}

public record ApurarSaldoCaixasBancariasInput
{
    public DateTime? DataInicial { get; set; }
    public DateTime? DataFinal { get; set; }
    public bool FiltrarPorDisponibilidade { get; set; }
    public bool FiltrarPorConciliacao { get; set; }
    public int[] CaixaBancariaOid { get; set; }
    public int[] FilialOid { get; set; }
    public int[] TpOOid { get; set; }
    public bool SaldoAnterior { get; set; }
}

public record ApurarSaldoCaixasBancariasOutput 
{
    public int Oid { get; set; }
    public decimal Saldo { get; set; }
}
