/*
 * Counts how many branches have a given additional-data item set to 'S'. Executar replaces a null
 * input with a default one and validates ItemOid. It then runs a parameterised raw SQL query on a
 * new SqlConnection built from the EF context's connection string, so the query runs on its own
 * connection. The single COUNT value is returned, and a failed check gives an E000A error.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using static Enterprise.Validacoes.PipelineValidacoes<Enterprise.UseCases.Filial.ObterQuantidadeFiliaisDadoAdicionalAtivoInput>;

namespace Enterprise.UseCases.Filial;

public class ObterQuantidadeFiliaisComDadoAdicionalAtivo
{
    public ResultadoOperacao<QuantidadeFiliaisDadoAdicionalOutPut> Executar(ObterQuantidadeFiliaisDadoAdicionalAtivoInput input, EnterpriseDBContext dbContext)
    {
        // A null input becomes ItemOid = 0, which fails the ItemOid > 7 rule and returns an E000A
        // error instead of a null reference.
        input ??= new ObterQuantidadeFiliaisDadoAdicionalAtivoInput();
        var validacoes = _ExecutarValidacoes(input, dbContext);

        return validacoes.DadosValidos
        ? _ContinuarAposValidacoes(input, dbContext)
        : new ResultadoOperacao<QuantidadeFiliaisDadoAdicionalOutPut>
        {
            Resultado = null,
            Status = StatusOperacao.ERRO,
            Erro = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                {
                    {"%mensagem", validacoes.Mensagem},
                })
            },
        };
    }

    /// <summary>
    /// Only ItemOid values of 8 or more pass; 7 or less is rejected with "Um oid válido deve ser
    /// informado."
    /// </summary>
    public ResultadoValidacao<ObterQuantidadeFiliaisDadoAdicionalAtivoInput> _ExecutarValidacoes(
        ObterQuantidadeFiliaisDadoAdicionalAtivoInput input, EnterpriseDBContext dbContext)
    => new PipelineValidacoes<ObterQuantidadeFiliaisDadoAdicionalAtivoInput>(input)
        .Adicionar(p => p.ItemOid > 7, "Um oid válido deve ser informado.")
    .Executar();

    public ResultadoOperacao<QuantidadeFiliaisDadoAdicionalOutPut> _ContinuarAposValidacoes(
        ObterQuantidadeFiliaisDadoAdicionalAtivoInput input, EnterpriseDBContext dbContext)
    {
        using SqlConnection connection = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString);
        connection.Open();

        using SqlCommand command = new SqlCommand(_ObterSqlConsulta(input), connection);
        // ItemOid is bound as a parameter, not joined into the SQL text.
        command.Parameters.AddWithValue("@ItemOid", input.ItemOid);
        using SqlDataReader reader = command.ExecuteReader();
        // Read must come before the column is indexed. The aggregate query yields one row holding
        // the count.
        reader.Read();
        if (!reader.HasRows)
            return new ResultadoOperacao<QuantidadeFiliaisDadoAdicionalOutPut> { Resultado = null, Status = StatusOperacao.ERRO, Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = "Filial não encontrada" } };

        // The column named Registro in the query is read as an int.
        return new ResultadoOperacao<QuantidadeFiliaisDadoAdicionalOutPut>
        {

            Resultado = new QuantidadeFiliaisDadoAdicionalOutPut
            {
                Quantidade = (int)reader["Registro"]
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO,
        };
        
    }
    /// <summary>
    /// Joins Aditivo rows to FilialCad by rItem = OID and keeps those whose definition is ItemOid
    /// and whose SValor, trimmed and upper-cased, equals 'S'. For example, ' s ' counts and 'N'
    /// does not.
    /// </summary>
    private string _ObterSqlConsulta(ObterQuantidadeFiliaisDadoAdicionalAtivoInput input)
    => @"SELECT
                    COUNT(A.SValor) Registro             
                FROM 
                    FilialCad F 
                JOIN 
                    Aditivo A
                ON 
                    A.rItem = F.OID 
                WHERE 
                    A.rDefinicao = @ItemOid 
                AND UPPER(RTRIM(LTRIM(A.SValor))) = 'S'";
}
