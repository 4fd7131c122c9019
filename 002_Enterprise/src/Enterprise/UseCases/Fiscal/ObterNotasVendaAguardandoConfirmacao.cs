/*
 * Lists sale invoice items that are waiting for confirmation for one branch, and reports the
 * outcome as a ResultadoOperacao instead of throwing. Executar validates the filters first. Only
 * when they pass does it call _ContinuarAposValidacoes, which runs the SQL built by
 * _ObterSqlNotasVendaAguardandoConfirmacao through _ListarNotasVendaAguardandoConfirmacao and maps
 * each row to an item. The SQL builder and the parameter code test the same filter fields, so they
 * must stay in agreement. Any exception raised along the way is turned into an error result by the
 * catch in Executar.
 */
using Enterprise.Validacoes;
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Npgsql.PostgresTypes;
using Enterprise.Utils;
using System.Collections.Generic;

namespace Enterprise.UseCases.Fiscal
{
    public class ObterNotasVendaAguardandoConfirmacao
    {
        public ResultadoOperacao<NotasVendaAguardandoConfirmacaoOutPut> Executar(ParametrosListarNotasVendasAguardandoConfirmacaoInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                // Realiza as validações dos parâmetros de entrada 
                ResultadoValidacao<string> resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

                // When validation fails, no query runs. The result carries code E000A, and its
                // message is built by putting the validation text in place of the %mensagem
                // placeholder.
                ResultadoOperacao<NotasVendaAguardandoConfirmacaoOutPut> resultado =
                    resultadoValidacao.DadosValidos
                        ? //Continua a operação
                        _ContinuarAposValidacoes(filtros, dbContext)
                        : //Gera uma Mensagem de erro e retorna
                        new ResultadoOperacao<NotasVendaAguardandoConfirmacaoOutPut>
                        {
                            Resultado = null,
                            Status = StatusOperacao.ERRO,
                            Erro = new ErroSistema
                            {
                                CodigoErro = "E000A",
                                Mensagem = new ObterMensagemErro().Executar
                                                            (
                                                                "E000A",
                                                                new()
                                                                {
                                                                    { "%mensagem", resultadoValidacao.Mensagem }
                                                                }
                                                            )
                            }
                        };
                return resultado;
            }
            catch (System.Exception e)
            {
                // Exceptions from validation, opening the connection, running the query or
                // converting a row are caught here and returned as an operation result instead of
                // propagating.
                return ObterResultadoOperacaoParaExcecao<NotasVendaAguardandoConfirmacaoOutPut>.Obter(e);
            }
        }

        /// <summary>
        /// There is a single rule: CodigoFilial must be non-empty, and an empty string fails with
        /// "Filial deve ser informada". The order number and date filters are optional and are not
        /// checked here.
        /// </summary>
        public ResultadoValidacao<string> _ExecutarValidacoes(
            ParametrosListarNotasVendasAguardandoConfirmacaoInput filtros,
            EnterpriseDBContext dbContext)
        {
            ResultadoValidacao<string> resultadoValidacao = new PipelineValidacoes<string>()

            .Adicionar(_ => filtros.CodigoFilial.Length > 0,
                        "Filial deve ser informada")

            .Executar();

            return resultadoValidacao;
        }

        /// <summary>
        /// Called only after validation passes. It wraps the list in a successful result with Erro
        /// null; the list is empty when no rows match.
        /// </summary>
        public ResultadoOperacao<NotasVendaAguardandoConfirmacaoOutPut> _ContinuarAposValidacoes(
            ParametrosListarNotasVendasAguardandoConfirmacaoInput filtros,
            EnterpriseDBContext dbContext)
        {
            List<NotasVendaAguardandoConfirmacaoOutPutItem> listaNotasVendaAguardandoConfirmacao = new List<NotasVendaAguardandoConfirmacaoOutPutItem>();

            // Obter Lista Notas Venda Aguardando Confirmação
            listaNotasVendaAguardandoConfirmacao = _ListarNotasVendaAguardandoConfirmacao(filtros, dbContext);

            return new ResultadoOperacao<NotasVendaAguardandoConfirmacaoOutPut>
            {
                Resultado = new NotasVendaAguardandoConfirmacaoOutPut()
                {
                    ListaNotasVendaAguardandoConfirmacao = listaNotasVendaAguardandoConfirmacao
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        public List<NotasVendaAguardandoConfirmacaoOutPutItem> _ListarNotasVendaAguardandoConfirmacao(
            ParametrosListarNotasVendasAguardandoConfirmacaoInput filtros,
            EnterpriseDBContext dbContext)
        {
            // Opens a separate SqlConnection using the EF context's connection string, so the
            // query runs outside EF's own connection. The using blocks close it when the method
            // returns.
            using (var conn = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                conn.Open();
                var sql = _ObterSqlNotasVendaAguardandoConfirmacao(filtros);

                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    // A null CodigoFilial is sent as DBNull. Because the query compares it with
                    // "=", a NULL parameter matches no rows.
                    cmd.Parameters.AddWithValue("@CodigoFilial", (object)filtros.CodigoFilial ?? System.DBNull.Value);

                    // These date parameters are added under the same Length > 0 checks that append
                    // the date clauses to the SQL. If the checks diverged, the text would
                    // reference an undeclared parameter. The dates are sent as strings, and SQL
                    // Server converts them when comparing with NF.DTEMIS.
                    if (filtros.DataInicio.Length > 0)
                    {
                        cmd.Parameters.AddWithValue("@DataInicio", filtros.DataInicio);
                    }

                    if (filtros.DataFim.Length > 0)
                    {
                        cmd.Parameters.AddWithValue("@DataFim", filtros.DataFim);
                    }

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        List<NotasVendaAguardandoConfirmacaoOutPutItem> listaNotasVendaAguardandoConfirmacao = new List<NotasVendaAguardandoConfirmacaoOutPutItem>();

                        // Produces one item per result row.
                        while (reader.Read())
                        {
                            NotasVendaAguardandoConfirmacaoOutPutItem notaVendaAguardandoConfirmacaoOutItem =
                            new NotasVendaAguardandoConfirmacaoOutPutItem
                            {
                                NumNota = reader["NUMNOTA"]?.ToString(),
                                Serie = reader["SERIE"]?.ToString(),
                                NumPed = System.Convert.ToInt32(reader["NUMPED"]),
                                DtPedido = System.Convert.ToDateTime(reader["DTPEDIDO"]),
                                DtEmis = System.Convert.ToDateTime(reader["DTEMIS"]),
                                Filial = reader["FILIAL"]?.ToString(),
                                FilialRetirada = reader["FILIALRETIRADA"]?.ToString(),
                                RazaoCli = reader["RAZAOCLI"]?.ToString(),
                                CodPro = reader["CODPRO"]?.ToString(),
                                CodInterno = reader["CODINTERNO"]?.ToString(),
                                DescricaoLonga = reader["DESCRICAOLONGA"]?.ToString(),
                                Quant = System.Convert.ToDecimal(reader["QUANT"]),
                                Unid = reader["UNID"]?.ToString(),
                                DtPrevisaoEntrega = System.Convert.ToDateTime(reader["DTPREVISAOENTREGA"]),
                                IdControleConfirmacaoNF = System.Convert.ToInt32(reader["IDCONTROLECONFIRMACAONF"])
                            };

                            listaNotasVendaAguardandoConfirmacao.Add(notaVendaAguardandoConfirmacaoOutItem);
                        }
                        return listaNotasVendaAguardandoConfirmacao;
                    }
                }
            }
        }

        public string _ObterSqlNotasVendaAguardandoConfirmacao(ParametrosListarNotasVendasAguardandoConfirmacaoInput filtros)
        {
            string sql;
            
            string sqlWhereAdicional = "";

            // The order number is an int and is written straight into the text. Zero or a negative
            // value adds no order filter.
            if(filtros.NumeroPedido > 0)
            {
                sqlWhereAdicional = sqlWhereAdicional + $" AND NF.NUMPED = {filtros.NumeroPedido}";
            }

            if(filtros.DataInicio.Length > 0)
            {
                sqlWhereAdicional = sqlWhereAdicional + " AND NF.DTEMIS >= @DataInicio";
            }

            if(filtros.DataFim.Length > 0)
            {
                sqlWhereAdicional = sqlWhereAdicional + " AND NF.DTEMIS <= @DataFim";
            }

            // The base filter selects control rows with STATUSNF 0, invoices with ATUALIZ 1 and no
            // DTCANCEL, and items whose FILIALTRANSFERENCIA equals the requested branch.
            // CNF.ITEMPEDIDO ties each control row to one order item. The aliases match the column
            // names the reader maps, and the suffix starts with " AND" so it follows the last
            // condition directly.
            sql = @"
             SELECT NF.NUMNOTA, NF.SERIE, NF.NUMPED, PD.DTPEDIDO, NF.DTEMIS, PD.FILIAL, IC.FILIALRETIRADA, PD.RAZAOCLI, IC.CODPRO, 
                    PROD.CODINTERNO, CP.DESCRICAOLONGA, IC.QUANT, IC.UNID, IC.DTPREVENT DTPREVISAOENTREGA, CNF.ID IDCONTROLECONFIRMACAONF
               FROM CONTROLECONFIRMACAONF CNF
               JOIN NFSAIDACAD NF ON CNF.NUMORD = NF.NUMORD
               JOIN PEDICLICAD PD ON CNF.NUMPED = PD.NUMPED
               JOIN ITEMCLICAD IC ON CNF.NUMPED = IC.NUMPED AND CNF.ITEMPEDIDO = IC.ITEM
               JOIN PRODUTOCAD PROD ON IC.CODPRO = PROD.CODPRO
               JOIN COMPLEMENTOPRODUTO CP ON PROD.CODPRO = CP.CODPRO 
              WHERE CNF.STATUSNF = 0
                AND NF.ATUALIZ = 1 AND NF.DTCANCEL IS NULL
                AND IC.FILIALTRANSFERENCIA = @CodigoFilial" + sqlWhereAdicional;

            return sql;
        }
    }
}
