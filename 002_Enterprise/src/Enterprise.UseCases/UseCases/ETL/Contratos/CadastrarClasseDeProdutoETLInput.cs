using System.ComponentModel.DataAnnotations;

namespace Enterprise.UseCases.ETL.Contratos
{
    /// <summary>
    /// Para cadastrar uma Classe de Produto.
    /// </summary>
    public record CadastrarClasseDeProdutoETLInput
    {
        /// <summary>
        /// Código da Classificacao.
        /// </summary>
        public string Classificacao { get; set; }

        /// <summary>
        /// Descrição da Classificacao.
        /// </summary>
        public string DescricaoClassificacao { get; set; }
    }
}
