/*
 * Lists the products linked to one tint-system category whose formula component type is in a
 * comma-separated list, reading them directly from SQL Server. Executar runs the validations
 * first. If they fail, it returns an E000A error carrying the validation message. If they pass,
 * _ContinuarAposValidacoes wraps the rows from _ListarDadosProdutos in a success result. Any
 * exception is turned into a result by ObterResultadoOperacaoParaExcecao rather than thrown to the
 * caller. The EF context supplies only the connection string; each call opens and disposes its own
 * SqlConnection.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Tintometrico {

    public class ObterProdutosTintometrico
    {

        public ResultadoOperacao<ProdutoTintometricoOutput> Executar(
            int OidCategoriaTintometrico,
            string ListaTipoComponente,
            EnterpriseDBContext dbContext)
        {
            try
            {
                var validacao = _ExecutarValidacoes(OidCategoriaTintometrico, ListaTipoComponente);
                // The database is queried only when every validation passes; otherwise the first
                // failing message is placed into the E000A text under the %mensagem key.
                var resultado = 
                    validacao.DadosValidos
                    ? _ContinuarAposValidacoes(OidCategoriaTintometrico, ListaTipoComponente, dbContext)
                    : new ResultadoOperacao<ProdutoTintometricoOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<String, String> {
                                {"%mensagem", validacao.Mensagem!}}
                            )
                        }
                    };

                return resultado;
            }
            catch (Exception e)
            {
                // Query and cast errors end up here too, so callers always receive a result object
                // instead of an exception.
                return ObterResultadoOperacaoParaExcecao<ProdutoTintometricoOutput>.Obter(e);
            }
        }

        /// <summary>
        /// The pipeline gets no input value, and both checks read the captured arguments. An id
        /// below 7 fails with the first message; for example, 6 is rejected. An empty component
        /// list fails with the second message.
        /// </summary>
        public ResultadoValidacao<string> _ExecutarValidacoes(int OidCategoriaTintometrico, string ListaTipoComponente)
        {
            var pipeline = new PipelineValidacoes<string>(null);
            pipeline.Adicionar(
                (_) => OidCategoriaTintometrico >= 7,
                "Oid Sistema Tintométrico deve ser informado");
            pipeline.Adicionar(
                (_) => ListaTipoComponente.Length > 0,
                "Tipo de Componente deve ser informado");
            return pipeline.Executar();
        }

        public ResultadoOperacao<ProdutoTintometricoOutput> _ContinuarAposValidacoes(
            int OidCategoriaTintometrico,
            string ListaTipoComponente,
            EnterpriseDBContext dbContext)
        {
            List<ProdutoTintometricoOutputItem> listaDadosProdutos = new List<ProdutoTintometricoOutputItem>();

            listaDadosProdutos = _ListarDadosProdutos(OidCategoriaTintometrico, ListaTipoComponente, dbContext);

            return new ResultadoOperacao<ProdutoTintometricoOutput>()
            {
                Resultado = new ProdutoTintometricoOutput()
                {
                    DadosProduto = listaDadosProdutos
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO,
            };
        }

        public List<ProdutoTintometricoOutputItem> _ListarDadosProdutos(int OidCategoriaTintometrico, string ListaTipoComponente, EnterpriseDBContext dbContext)
        {
            using (SqlConnection connection = new SqlConnection(
                dbContext.Database.GetDbConnection().ConnectionString))
            {
                connection.Open();

                // Each entry is trimmed of spaces and then of single quotes, so "'A', 'B'" becomes
                // A and B. An empty entry, as in "A,,B", becomes an empty-string value.
                var tiposComponente = ListaTipoComponente
                    .Split(',')
                    .Select(tipo => tipo.Trim().Trim('\''))
                    .ToList();
                // Builds one placeholder per entry, @tipoComponente0, @tipoComponente1 and so on,
                // in the same order as tiposComponente.
                var nomesParametros = tiposComponente
                    .Select((_, indice) => $"@tipoComponente{indice}")
                    .ToList();

                // The category id is an int and is written into the text directly, while the
                // component types go through parameters. The left joins with COALESCE give 0 and
                // '' when a product has no matching packaging or collection. The collection join
                // only matches components of type 'G'. Rows are sorted by product, then by
                // component.
                string sql = $@"
                   SELECT P.CODPRO, F.CODCOMPONENTE, F.SISTEMATINTOMETRICO, F.TIPOCOMPONENTE, F.CODCOMPONENTEEXTERNO, 
                          COALESCE(E.CODEMBALAGEM,0) CODEMBALAGEM, COALESCE(E.CODEMBALAGEMEXTERNO,'') CODEMBALAGEMEXTERNO,
                          COALESCE(G.CODCOMPONENTE,0) CODCOLECAO, COALESCE(G.CODCOMPONENTEEXTERNO,'') CODCOLECAOEXTERNO 
                     FROM PRODUTOCAD P
                     JOIN COMPLEMENTOPRODUTO CP ON P.CODPRO = CP.CODPRO
                     JOIN COMPONENTEFORMULA F ON CP.CODCOMPONENTE = F.CODCOMPONENTE AND F.SISTEMATINTOMETRICO = {OidCategoriaTintometrico}
                     LEFT JOIN EMBALAGEMFORMULA E ON CP.CODEMBALAGEM = E.CODEMBALAGEM AND E.SISTEMATINTOMETRICO = {OidCategoriaTintometrico}
                     LEFT JOIN COMPONENTEFORMULA G ON CP.CODCOLECAO = G.CODCOMPONENTE AND G.SISTEMATINTOMETRICO = {OidCategoriaTintometrico} AND G.TIPOCOMPONENTE = 'G'
                    WHERE F.TIPOCOMPONENTE IN ({string.Join(", ", nomesParametros)}) 
                    ORDER BY P.CODPRO, F.CODCOMPONENTE ";

                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    for (int indice = 0; indice < tiposComponente.Count; indice++)
                    {
                        // Name and value share the same index, which ties each placeholder in the
                        // IN list to its own entry.
                        command.Parameters.AddWithValue(nomesParametros[indice], tiposComponente[indice]);
                    }

                    using (SqlDataReader data = command.ExecuteReader())
                    {
                        List<ProdutoTintometricoOutputItem> listaDadosProdutos = new List<ProdutoTintometricoOutputItem>();

                        while (data.Read())
                        {
                            // Columns from the inner joins are cast as they come. The packaging
                            // and collection columns can't be NULL here, because the query already
                            // applies COALESCE to them.
                            var dadoProduto = new ProdutoTintometricoOutputItem()
                            {
                                CodigoProduto = (string)data["CODPRO"],
                                CodigoComponente = (int)data["CODCOMPONENTE"],
                                SistemaTintometrico = (int)data["SISTEMATINTOMETRICO"],
                                TipoComponente = (string)data["TIPOCOMPONENTE"],
                                CodigoComponenteExterno = (string)data["CODCOMPONENTEEXTERNO"],
                                CodigoEmbalagem = (int)data["CODEMBALAGEM"],
                                CodigoEmbalagemExterno = (string)data["CODEMBALAGEMEXTERNO"],
                                CodigoColecao = (int)data["CODCOLECAO"],
                                CodigoColecaoExterno = (string)data["CODCOLECAOEXTERNO"]
                            };

                            listaDadosProdutos.Add(dadoProduto);
                        }

                        // Returning from inside the using blocks still disposes the reader, the
                        // command and the connection.
                        return listaDadosProdutos;
                    }
                }
            }
        }
    }
}
