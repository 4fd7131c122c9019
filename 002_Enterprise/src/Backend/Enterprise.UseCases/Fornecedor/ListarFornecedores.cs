/*
 * Searches stored people for suppliers and returns them as a flat, name-ordered list. Executar
 * turns null arguments into empty strings. _ObterFornecedores then runs one Entity Framework query
 * that eagerly loads classifications with their categories and the additional-data rows. The
 * mapping step reads those loaded rows to fill in the state registration. Any exception thrown
 * along the way is turned into a result by ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Fornecedor
{
    public class ListarFornecedores
    {
        public ResultadoOperacao<ListarTodosFornecedoresOutput> Executar(string cpfCnpjNome, string codigoFornecedor, string inscricaoEstadual, EnterpriseDBContext dbContext)
        {
            try
            {
                // An empty string makes StartsWith match every row, so an omitted name/identifier
                // does not narrow the search.
                cpfCnpjNome = cpfCnpjNome ?? string.Empty;
                codigoFornecedor = codigoFornecedor ?? string.Empty;
                inscricaoEstadual = inscricaoEstadual ?? string.Empty;

                var resultadoOperacao = _ObterFornecedores(cpfCnpjNome, codigoFornecedor, inscricaoEstadual, dbContext);

                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<ListarTodosFornecedoresOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// A person is kept when all of these hold. Its Oid is not 7 and it is not marked deleted.
        /// Its identifier or name starts with cpfCnpjNome, or its name matches cpfCnpjNome as a
        /// LIKE pattern, so a caller can pass wildcards such as "%SILVA%". When a supplier code is
        /// given, the code matches after zero-padding to six characters ("42" becomes "000042").
        /// When a state registration is given, some additional-data row of either the legal-entity
        /// or the individual kind carries that exact text. It has a classification with Oid 7 or in
        /// the FORNECEDOR category. ToList runs the query here.
        /// </summary>
        private ResultadoOperacao<ListarTodosFornecedoresOutput> _ObterFornecedores(string cpfCnpjNome, string codigoFornecedor, string inscricaoEstadual, EnterpriseDBContext dbContext)
        {
            // Montar Query Entidade Pessoa
            var listaPessoasFornecedores = dbContext.Pessoas.Include(x => x.Classificacoes).ThenInclude(x => x.Categoria)
                                                            .Include(x => x.Aditivos)
                                            .Where(x => x.Oid != 7 &&
                                                        !x.Excluido &&
                                                        (x.Identificador.StartsWith(cpfCnpjNome) ||
                                                         x.Nome.StartsWith(cpfCnpjNome) ||
                                                         EF.Functions.Like(x.Nome, cpfCnpjNome)) &&
                                                        (string.IsNullOrWhiteSpace(codigoFornecedor) || 
                                                         x.Codigo == codigoFornecedor.PadLeft(6, '0')) &&
                                                        (string.IsNullOrWhiteSpace(inscricaoEstadual) ||
                                                         x.Aditivos.Any(a => a.ValorTexto == inscricaoEstadual &&
                                                                            (a.DadoAdicionalOid == Oid.DadoAdicional.PessoaJuridica.INSCRICAO_ESTADUAL ||
                                                                             a.DadoAdicionalOid == Oid.DadoAdicional.PessoaFisica.INSCRICAO_ESTADUAL))) &&
                                                        x.Classificacoes.Any(c => c.Oid == 7 ||
                                                                                  c.CategoriaOid == Oid.Classificacao.FORNECEDOR))
                                                        .OrderBy(x => x.Nome).ToList();

            // Reached only when the query did not throw, so the result is marked successful with
            // no error.
            return new ResultadoOperacao<ListarTodosFornecedoresOutput>()
            {
                Resultado = new ListarTodosFornecedoresOutput()
                {
                    Fornecedores = _MontarListaProdutosOutput(listaPessoasFornecedores),
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO,
            };
        }

        /// <summary>
        /// Projects each loaded person into FornecedoresOutput; a null list yields an empty list.
        /// </summary>
        private List<FornecedoresOutput> _MontarListaProdutosOutput(List<Models.Pessoa> fornecedores)
        {
            List<FornecedoresOutput> listaFornecedores = new List<FornecedoresOutput>();

            fornecedores?.ForEach(fornecedor =>
            {
                FornecedoresOutput fornecedoresOutput = new FornecedoresOutput()
                {
                    Oid = fornecedor.Oid,
                    Codigo = fornecedor.Codigo?.PadLeft(6, '0'),
                    Nome = fornecedor.Nome,
                    RazaoSocial = fornecedor.RazaoSocial,
                    CpfCnpj = fornecedor.Identificador,
                    InscricaoEstadual = fornecedor.Aditivos.FirstOrDefault(a => a.DadoAdicionalOid == Oid.DadoAdicional.PessoaJuridica.INSCRICAO_ESTADUAL ||
                                                                                a.DadoAdicionalOid == Oid.DadoAdicional.PessoaFisica.INSCRICAO_ESTADUAL)?.ValorTexto
                };

                listaFornecedores.Add(fornecedoresOutput);
            });

            return listaFornecedores;
        }
    }

    // DTO
    #region ListarProdutosOutput
    public record ListarTodosFornecedoresOutput
    {
        public List<FornecedoresOutput> Fornecedores { get; set; }
    }

    public record FornecedoresOutput
    {
        public int Oid { get; set; }
        public string? Codigo { get; set; }

        public string? Nome { get; set; }

        public string? RazaoSocial { get; set; }

        public string? CpfCnpj { get; set; }

        public string? InscricaoEstadual { get; set; }

    }
    #endregion
}
