/*
 * Lists the branches (FILIALCAD rows) that a user is linked to through UTILIZACAO. The list can be
 * narrowed by code, regional, city, state and name. Executar validates the input first and queries
 * only when validation passes. The SQL text is built from the filled filters and run on a new
 * SqlConnection opened with the EF context's connection string, and the rows are then sorted by
 * Nome in memory. The fragments refer to @codigo, @nomeCidade, @siglaEstado and @nomeFilial, and
 * _ObterNoBanco binds all four, so the SQL builder and the binding must stay in step.
 */
using Enterprise.DB;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Filial;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;

namespace Enterprise.UseCases.Filial
{
    public class ListarFiliais
    {
        public ResultadoOperacao<ListarFiliaisOutPut> Executar(FilialInput input, EnterpriseDBContext dbContext)
        {
            // A null input becomes an empty FilialInput, whose UsuarioOid of 0 then fails
            // validation, so the caller gets the E000A error result rather than a
            // NullReferenceException.
            input = input ?? new FilialInput();

            ResultadoValidacao<FilialInput> resultadoValidacao = _ExecutarValidacoes(input, dbContext);

            // When validation fails, the validator's message replaces the %mensagem placeholder of
            // the E000A text, Resultado stays null and the database is not touched.
            ResultadoOperacao<ListarFiliaisOutPut> resultado = resultadoValidacao.DadosValidos ? 
                _ContinuarAposValidacoes(input, dbContext) : new ResultadoOperacao<ListarFiliaisOutPut>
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

            return resultado;
        }

        public ResultadoValidacao<FilialInput> _ExecutarValidacoes(FilialInput input, EnterpriseDBContext dbContext)
        {
            // The only rule is that UsuarioOid is positive; every other filter is optional and is
            // checked only when the SQL is built.
            PipelineValidacoes<FilialInput> validacoes = new PipelineValidacoes<FilialInput>(input);

            validacoes
                .Adicionar(p => p.UsuarioOid > 0, "O usuário deve ser informado.", null);

            ResultadoValidacao<FilialInput> resultadoValidacao = validacoes.Executar();

            return resultadoValidacao;
        }

        private ResultadoOperacao<ListarFiliaisOutPut> _ContinuarAposValidacoes(FilialInput input, EnterpriseDBContext dbContext)
        {
            string sql = _ObterExpressaoSql(input);

            // The built SQL has no ORDER BY, so sorting happens here after reading; LINQ OrderBy
            // is stable, so equal names keep the order the database returned.
            List<FilialOutPut> filiais = _ObterNoBanco(sql, input, dbContext).OrderBy(f => f.Nome).ToList();

            ResultadoOperacao<ListarFiliaisOutPut> resultado = new ResultadoOperacao<ListarFiliaisOutPut>();

            resultado.Resultado = new ListarFiliaisOutPut { Filiais = filiais };
            resultado.Erro = null;
            resultado.Status = StatusOperacao.SUCESSO;

            return resultado;
        }

        private List<FilialOutPut> _ObterNoBanco(string sql, FilialInput input, EnterpriseDBContext dbContext)
        {
            // Opens its own ADO.NET connection from the context's connection string; the using
            // blocks dispose the reader, command and connection even if reading throws.
            using (SqlConnection conn = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                conn.Open();

                using (SqlCommand command = new SqlCommand(sql, conn))
                {
                    // All four parameters are bound whether or not their fragment was appended;
                    // null goes in as DBNull.Value because a parameter whose Value is plain null
                    // is not sent to the server.
                    command.Parameters.AddWithValue("@codigo", (object)input.Codigo ?? DBNull.Value);
                    command.Parameters.AddWithValue("@nomeCidade", (object)input.NomeCidade ?? DBNull.Value);
                    command.Parameters.AddWithValue("@siglaEstado", (object)input.SiglaEstado ?? DBNull.Value);
                    command.Parameters.AddWithValue("@nomeFilial", (object)input.NomeFilial ?? DBNull.Value);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        List<FilialOutPut> filiais = new List<FilialOutPut>();

                        while (reader.Read())
                        {
                            filiais.Add
                            (
                                new FilialOutPut
                                {
                                    Nome = (string)reader["NOME"],
                                    Codigo = reader["FILIAL"] as string,
                                    Oid = (int)reader["OID"],
                                }
                            );
                        }

                        return filiais;
                    }
                }
            }
        }

        private string _ObterExpressaoSql(FilialInput input)
        {
            string sql = $"";

            sql += _ObterSqlConsultaBase(input);

            sql += string.IsNullOrEmpty(input.Codigo) ? "" : _ObterSqlConsultaPorCodigo(input);

            sql += input.RegionalOid == 0 ? "" : _ObterSqlConsultaRegionais(input);

            sql += string.IsNullOrEmpty(input.NomeCidade) ? "" : _ObterSqlConsultaPorCidade(input);

            sql += string.IsNullOrEmpty(input.SiglaEstado) ? "" : _ObterSqlConsultaPorEstado(input);

            sql += string.IsNullOrEmpty(input.NomeFilial) ? "" : _ObterSqlConsultaPorNome(input);

            return sql;
        }

        private string _ObterSqlConsultaBase(FilialInput input)
        {
            // The base WHERE already holds the user restriction, so each later fragment begins
            // with AND; UsuarioOid is an int written straight into the text.
            return $"SELECT OID, NOME, FILIAL FROM FILIALCAD WHERE  \r\n        OID IN\r\n            (\r\n                SELECT RUTILIZADO FROM UTILIZACAO \r\n                WHERE RITEM = {input.UsuarioOid}\r\n            ) \r\n        ";
        }

        private string _ObterSqlConsultaPorCodigo(FilialInput input)
        {
            return " AND FILIAL = @codigo";
        }

        private string _ObterSqlConsultaRegionais(FilialInput input)
        {
            // Keeps branches whose ADITIVO value under definition 26805 is the chosen regional
            // category or a category whose RSUPER is that regional, among the descendants of
            // REGIONAL_COMPRAS.
            return $"\r\n            AND OID IN \r\n            (\r\n                SELECT RITEM FROM ADITIVO WHERE RDEFINICAO = 26805 AND NVALOR IN \r\n                (\r\n                    SELECT CA.OID FROM DESCENDENCIA DE\r\n                    INNER JOIN CATEGORIA CA ON DE.RSUB = CA.OID AND DE.RSUPER = {Enterprise.Oids.Oid.Categoria.REGIONAL_COMPRAS}\r\n                    WHERE CA.OID = {input.RegionalOid} OR CA.RSUPER = {input.RegionalOid}\r\n\t\t        )   \r\n            ) ";
        }

        private string _ObterSqlConsultaPorCidade(FilialInput input)
        {
            // Prefix match: @nomeCidade "Sao" matches city names starting with Sao. The subquery
            // repeats the user restriction and limits addresses to those classified under category
            // 1068.
            return $"\r\n        AND OID IN (\r\n                    SELECT EN.RITEM FROM ENDERECO_R EN\r\n                    JOIN CIDADE_R CI ON EN.RCIDADE = CI.OID\r\n                    JOIN PROVINCIA_R PR ON CI.RPROVINCIA = PR.OID\r\n                    WHERE EN.RITEM \r\n                    IN (\r\n                            SELECT OID FROM FILIALCAD \r\n                            WHERE OID IN \r\n                                (\r\n                                    SELECT RUTILIZADO FROM UTILIZACAO \r\n                                    WHERE RITEM = {input.UsuarioOid}\r\n                                )\r\n                        ) \r\n                    AND EN.OID IN (SELECT RITEM FROM CLASSIFICACAO WHERE RCATEGORIA = 1068)                    \r\n                    AND CI.NOME LIKE @nomeCidade + '%'\r\n                ) ";
        }

        private string _ObterSqlConsultaPorEstado(FilialInput input)
        {
            // Compares UPPER(PR.SIGLA) with the parameter as given; the city and state filters are
            // separate subqueries, so both can apply at once.
            return $"\r\n        AND OID IN (\r\n                    SELECT EN.RITEM FROM ENDERECO_R EN\r\n                    JOIN CIDADE_R CI ON EN.RCIDADE = CI.OID\r\n                    JOIN PROVINCIA_R PR ON CI.RPROVINCIA = PR.OID\r\n                    WHERE EN.RITEM \r\n                    IN (\r\n                            SELECT OID FROM FILIALCAD \r\n                            WHERE OID IN \r\n                                (\r\n                                    SELECT RUTILIZADO FROM UTILIZACAO \r\n                                    WHERE RITEM = {input.UsuarioOid}\r\n                                )\r\n                        ) \r\n                    AND EN.OID IN (SELECT RITEM FROM CLASSIFICACAO WHERE RCATEGORIA = 1068)                    \r\n                    AND UPPER(PR.SIGLA) = @siglaEstado\r\n                ) ";
        }

        private string _ObterSqlConsultaPorNome(FilialInput input)
        {
            // Contains match: @nomeFilial "Cen" matches any branch name with Cen anywhere in it.
            return "AND NOME LIKE '%' + @nomeFilial + '%' ";
        }


    }
}
