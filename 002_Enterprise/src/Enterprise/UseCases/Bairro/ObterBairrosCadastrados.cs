/*
 * Lists registered neighbourhoods (children of the BAIRRO category) whose names start with a given
 * prefix, ordered by name and returned as Oid/Nome pairs. Exceptions are turned into an error
 * result instead of propagating.
 */
using Enterprise.UseCases.Erros;
using Enterprise.Utils;

namespace Enterprise.UseCases.Bairro
{
    public class ObterBairrosCadastrados
    {
        public ResultadoOperacao<ObterBairrosCadastradosOutput> Executar(string nomeBairro, EnterpriseDBContext dbContext)
        {

            try
            {
                // Null or whitespace becomes an empty prefix, and StartsWith with an empty string
                // matches every name, so all neighbourhoods come back.
                nomeBairro = !string.IsNullOrWhiteSpace(nomeBairro) ? nomeBairro : string.Empty;

                return _ObterNoBanco(nomeBairro, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<ObterBairrosCadastradosOutput>.Obter(ex);
            }
        }

        private ResultadoOperacao<ObterBairrosCadastradosOutput> _ObterNoBanco(string nomeBairro, EnterpriseDBContext dbContext)
        {
            // The prefix is matched against Nome as stored, so "Cen" returns "Centro"; rows named
            // exactly "#Apagado#" are excluded.
            var bairros = dbContext.Categorias.Where(c => c.CategoriaPaiOid == Oids.Oid.Categoria.BAIRRO)
                                                           .Where(c => c.Nome.StartsWith(nomeBairro))
                                                           .Where(c => c.Nome != "#Apagado#")
                                                           .OrderBy(x => x.Nome)
                                                           .ToList();

            return new ResultadoOperacao<ObterBairrosCadastradosOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = new ObterBairrosCadastradosOutput
                {
                    Bairros = bairros != null ? bairros.Select(x => _ConverterCategoriaBairroParaBairroOutput(x)).ToList() : null
                },
                Erro = null
            };
        }

        private BairroCadastradoOutput _ConverterCategoriaBairroParaBairroOutput(Models.Categoria categoriaBairro)
        {
            return new BairroCadastradoOutput
            {
                Oid = categoriaBairro.Oid,
                Nome = categoriaBairro.Nome
            };
        }
    }

    /// <summary>
    /// Output item exposing only the category's Oid and Nome.
    /// </summary>
    public class BairroCadastradoOutput
    {
        public int Oid { get; set; }
        public string Nome { get; set; }
    }

    /// <summary>
    /// Wrapper for the list returned as Resultado.
    /// </summary>
    public class ObterBairrosCadastradosOutput
    {
        public List<BairroCadastradoOutput> Bairros { get; set; }
    }
}
