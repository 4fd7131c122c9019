using System.Xml.Serialization;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.Estoque;

/// <summary>
/// Registro dos tipos de filtros incluídos no registro por cada filial.
/// </summary>
public record FiltrosRegistroDeInventario
{   
    /// <summary>
    /// Filial, campo completo de 8 posições
    /// </summary>
    public string? Filial { get; set; }
    /// <summary>
    /// Número da página do livro
    /// </summary>
    public int NumeroPagina { get; set; }
    /// <summary>
    /// Depósito caso haja, ou branco caso não há
    /// </summary>
    public string? Deposito { get; set; }
    /// <summary>
    /// Período inventarial associado ao relatório formatado (AAAAMM)
    /// </summary>
    public string? PeriodoMesAno { get; set; }
    /// <summary>
    /// &lt;, =, &gt;
    /// </summary>
    public string? CondicaoFiltroSaldoDoProduto { get; set; }
    /// <summary>
    /// Saldo em estoque em unidades para filtros de condição acima
    /// </summary>
    public decimal SaldoDoProduto { get; set; }
    /// <summary>
    /// SIM/NÃO
    /// </summary>
    public string? EmiteNomeDaFilial { get; set; }
    /// <summary>
    /// A lista de classes a serem processadas. No cabeçalho do relatório aparece apenas para o usuário
    /// </summary>
    public string[]? Classes { get; set; }
    /// <summary>
    /// SIM/NÃO
    /// </summary>
    public string? ImprimirNumeroDoLivro { get; set; }
    /// <summary>
    /// SIM/NÃO
    /// </summary>
    public string? ImprimirProdutosEmTransito { get; set; }
    /// <summary>
    /// SIM/NÃO
    /// </summary>
    public string? ImprimirQuantidadeEmDepositoEmQuadroSeparado { get; set; }
    /// <summary>
    /// SIM/NÃO
    /// </summary>
    public string? ImprimirDescricaoLonga { get; set; }
    /// <summary>
    /// SIM/NÃO
    /// </summary>
    public string? AgrupaProdutoPorST { get; set; }
    /// <summary>
    /// CODIGO/DESCRICAO/DEPOSITO
    /// </summary>
    public string? OrdemRelatorio { get; set; }
    /// <summary>
    /// RTF/PDF/TXT
    /// </summary>
    public FormatoSaidaRelatorio? FormatoSaidaSelecionado { get; set; }
}
