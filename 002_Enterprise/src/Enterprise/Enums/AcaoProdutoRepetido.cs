/*
 * Two actions for a repeated product, each with a code and a label.
 */
using Enterprise.ProjetoWeb.Core;
namespace Enterprise;



public enum AcaoProdutoRepetido
{
    [StringValue("0", "Inserir Novo")]
    InserirNovo = 0,

    [StringValue("1", "Incrementar Quantidade")]
    IncrementarQuantidade = 1
}
