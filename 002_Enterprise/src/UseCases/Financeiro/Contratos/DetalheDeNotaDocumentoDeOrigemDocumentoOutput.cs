/*
 * Mutable record holding one item row of a DocumentoDeOrigem note. It carries the row's position,
 * item id, text, quantities and prices, plus matching groups of fields for Pis, Cofins, VPC,
 * Bonificacao and Equalizacao.
 */
namespace Enterprise.UseCases.Financeiro.Contratos;

public record DetalheDeNotaDocumentoDeOrigemDocumentoOutput {
    public int NumeroOrdemNota { get; set; }

    public int ItemNotaId { get; set; }
    
    /// <summary>
    /// The string properties have no initializer, so each stays null until assigned.
    /// </summary>
    public string Descricao { get; set; }

    public string Unidade { get; set; }

    public decimal Quantidade { get; set; }

    public decimal ValorUnitario { get; set; }

    public decimal Ipi { get; set; }

    public decimal Desconto { get; set; }

    /// <summary>
    /// ValorTotal is stored as set and is not computed here from Quantidade, ValorUnitario, Ipi or
    /// Desconto.
    /// </summary>
    public decimal ValorTotal { get; set; }

    public decimal PisBaseDeCalculo { get; set; }

    public decimal PisAliquota { get; set; }

    public decimal PisValor { get; set; }

    public string PisCST { get; set; }

    public decimal CofinsBaseDeCalculo { get; set; }

    public decimal CofinsAliquota { get; set; }

    public decimal CofinsValor { get; set; }

    public string CofinsCST { get; set; }

    public decimal VPCValor { get; set; }

    public string VPCContrato { get; set; }

    public decimal BonificacaoValor { get; set; }

    public string BonificacaoContrato { get; set; }

    public decimal EqualizacaoValor { get; set; }

    public string EqualizacaoContrato { get; set; }
}
