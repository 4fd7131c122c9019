/*
 * Finds the barcode for a product code. Executar first checks that the code is filled in and that
 * a product with it exists. It then loads candidate codes with raw SQL from the product's internal
 * code and its references. It returns the first candidate whose length is a GTIN length and whose
 * three-character prefix falls inside a range stored in PrefixosGTIN. When no candidate passes, an
 * empty string is the successful result, while validation failures and exceptions come back as
 * error results.
 */
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Produto
{
    public class ObterEanProduto
    {
        public ResultadoOperacao<string> Executar(string codigoProduto, EnterpriseDBContext dbContext)
        {
            try
            {
                // Validation runs before any barcode lookup. If a check fails, the SQL query is
                // skipped and the result is error E000A, with the pipeline's message substituted
                // for %mensagem.
                ResultadoValidacao<string> resultadoInput = _ExecutarValidacoes(codigoProduto, dbContext);

                ResultadoOperacao<string> resultado = resultadoInput.DadosValidos
                    ? _ContinuarAposValidacoes(codigoProduto, dbContext)
                    : new ResultadoOperacao<string>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                            {
                                { "%mensagem", resultadoInput.Mensagem }
                            })
                        }
                    };

                return resultado;
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<string>.Obter(ex);
            }
        }

        /// <summary>
        /// There are two checks: the code must not be blank, and a product with that code must
        /// exist. SingleOrDefault throws if more than one product shares the code, and Executar
        /// turns that exception into an error result.
        /// </summary>
        public ResultadoValidacao<string> _ExecutarValidacoes(string codigoProduto, EnterpriseDBContext dbContext)
        {
            PipelineValidacoes<string> pipeline = new(codigoProduto);

            return pipeline
                .Adicionar(_ => !string.IsNullOrWhiteSpace(codigoProduto),
                            mensagem: $"Código do Produto não informado.")
                .Adicionar(_ => dbContext.Produtos.Where(x => x.Codigo == codigoProduto).SingleOrDefault() != null,
                            _ => $"Produto não encontrado para o código produto ({codigoProduto}) informado.")
                .Executar();
        }

        private ResultadoOperacao<string> _ContinuarAposValidacoes(string codigoProduto, EnterpriseDBContext dbContext)
        {
            return new ResultadoOperacao<string>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _ObterEAN(codigoProduto, dbContext),
                Erro = null
            };
        }

        public string _ObterEAN(string codigoProduto, EnterpriseDBContext dbContext)
        {
            List<string> candidatosEan = _ObterListaCandidatosEanProduto(codigoProduto, dbContext);

            return _ValidarCandidatosEan(candidatosEan, dbContext);
        }

        private string _ValidarCandidatosEan(List<string> candidatos, EnterpriseDBContext dbContext)
        {
            // Drops the head of the list in place and returns the same list, so the recursion
            // below consumes the caller's list.
            Func<List<string>, List<string>> proximaResilicaoCandidatos = lista =>
            {
                lista.RemoveAt(0);
                return lista;
            };

            // When the query returns no candidates there is no EAN, and an empty string is
            // returned as a successful result.
            if (candidatos.Count <= 0) return string.Empty;

            bool candidatoValido = _ValidarGtin(candidatos.First().Trim(), dbContext);

            if (candidatoValido == false)
            {
                // Example: ["ABC", " 7891234567895 "] fails on "ABC" (length 3), removes it and
                // recurses. The trimmed second value has length 13 and is returned if its prefix
                // "789" is in a stored range.
                return candidatos.Count == 1 ? string.Empty : _ValidarCandidatosEan(proximaResilicaoCandidatos(candidatos), dbContext);
            }

            // The trimmed value is returned, so padding stored in the database never reaches the
            // caller.
            return candidatos.First().Trim();
        }

        private bool _ValidarGtin(string candidato, EnterpriseDBContext dbContext)
        {
            // The accepted lengths are those of GTIN-8, GTIN-12, GTIN-13 and GTIN-14. Any other
            // length is rejected before the database is queried.
            int[] tamanhosWhiteList = new int[]{ 8, 12, 13, 14 };

            int tamanhoCandidato = candidato.Length;
            bool tamanhoValido = tamanhosWhiteList.ToList().Exists(x => x == tamanhoCandidato);

            if (tamanhoValido == false) return false;

            // A GTIN-14 starts with an indicator digit, so its prefix is read from positions 1 to
            // 3, and other lengths use the first three characters. Example: "17891234567892" and
            // "7891234567895" both give "789".
            string prefixoGtin = tamanhoCandidato == 14 ? candidato.Substring(1, 3) : candidato.Substring(0, 3);

            return _ValidarPrefixoGtinEan(prefixoGtin, dbContext);
        }

        /// <summary>
        /// Returns true when at least one PrefixosGTIN row has PrefixoInicial &lt;= prefixoGtin
        /// &lt;= PrefixoFinal, compared ordinally and ignoring case. For three-digit strings this
        /// matches numeric order, so "789" lies inside "789".."790".
        /// </summary>
        public bool _ValidarPrefixoGtinEan(string prefixoGtin, EnterpriseDBContext dbContext)
        {
            StringComparer cmp = StringComparer.OrdinalIgnoreCase;

            List<Models.PrefixoGTIN>? resultado = dbContext.PrefixosGTIN.Where(x => (cmp.Compare(x.PrefixoInicial, prefixoGtin) == 0 || cmp.Compare(x.PrefixoInicial, prefixoGtin) < 0)
                                                                            && (cmp.Compare(x.PrefixoFinal, prefixoGtin) == 0 || cmp.Compare(x.PrefixoFinal, prefixoGtin) > 0))
                                                                .ToList();
            return resultado is not null && resultado.Count > 0;
        }

        /// <summary>
        /// Runs raw SQL on the context's own connection. The connection is opened here and closed
        /// in finally whatever happens, and the catch only rethrows.
        /// </summary>
        private List<string> _ObterListaCandidatosEanProduto(string codigoProduto, EnterpriseDBContext dbContext)
        {
            var codigoProdutoParam = new SqlParameter("@CodigoProduto", codigoProduto);

            DbConnection connection = dbContext.Database.GetDbConnection();

            try
            {
                connection.Open();
                using DbCommand command = connection.CreateCommand();

                // The product's CODINTERNO gets order 0 and each PRODREFCAD reference is ordered
                // by its ID. Both are kept only when dbo.valida_ean returns 1, and the product
                // code is bound as a parameter.
                command.CommandText = @"SELECT T1.CODINTERNO FROM (SELECT P.CODINTERNO, 0 AS ORDEM FROM PRODUTOCAD P WHERE P.CODPRO = @CodigoProduto
                AND dbo.valida_ean(P.CODINTERNO) = 1 UNION ALL SELECT R.REFERENCIA, R.ID AS ORDEM FROM PRODREFCAD R WHERE R.CODPRO = @CodigoProduto 
                AND dbo.valida_ean(R.REFERENCIA) = 1) AS T1 ORDER BY T1.ORDEM";

                command.Parameters.Add(codigoProdutoParam);
                // Reads the first column as a string, which is the only column the SELECT returns.
                Func<DbDataReader, string> map = dado => (string)dado[0];

                using DbDataReader dataReader = command.ExecuteReader();
                List<string> candidatos = new List<string>();
                while (dataReader.Read())
                {
                    candidatos.Add(map(dataReader));
                }

                return candidatos;
            }
            catch(Exception)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }
    }
}
