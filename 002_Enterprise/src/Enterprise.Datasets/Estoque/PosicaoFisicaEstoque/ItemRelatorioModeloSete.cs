/*
 * Holds one output row of a physical stock position report as plain settable properties with no
 * logic, so every value, including derived ones such as Disponivel, must be set by the code that
 * builds the rows.
 */
using System;

namespace Enterprise.Datasets.Estoque.PosicaoFisicaEstoque;

public sealed class ObjetoFinalModeloSete
{
    /// <summary>
    /// Non-nullable strings start as null! only to satisfy nullable analysis, so they stay null
    /// until the builder assigns them.
    /// </summary>
    public string CodigoProduto { get; set; } = null!;
    public string Descricao { get; set; } = null!;
    public string Unidade { get; set; } = null!;
    public string CodigoFilial { get; set; } = null!;
    public decimal QuantidadeEstoque { get; set; }
    public decimal EstoqueMaximo { get; set; }
    public decimal EstoqueMinimo { get; set; }
    public decimal PesoUnitario { get; set; }
    public string LocalFisico { get; set; } = null!;
    public decimal ControleValidade { get; set; }
    /// <summary>
    /// Lot, validity and classification fields are nullable and may stay unset for items without
    /// that data.
    /// </summary>
    public string? Lote { get; set; }
    public DateTime? Validade { get; set; }
    public string? Bitola { get; set; }
    public string? Tonalidade { get; set; }
    public string? ClasseLocal { get; set; }
    public decimal Quantidade { get; set; }
    public string? LoteInterno { get; set; }
    public string? LocalFisicoLote { get; set; }
    public decimal VendaMinima { get; set; }
    public decimal VendaMinimaFilial { get; set; }
    public decimal VendaMinimaProduto { get; set; }
    public string? ClasseProduto { get; set; }
    public string? Fornecedor { get; set; }
    public string? CodigoInterno { get; set; }
    public decimal QuantidadeReservada { get; set; }
    public decimal QuantidadeReservadaLote { get; set; }
    /// <summary>
    /// Peso is a double while the other quantities are decimal, so arithmetic that mixes them needs
    /// an explicit conversion.
    /// </summary>
    public double Peso { get; set; }
    public decimal Volume { get; set; }
    public string? DescricaoLonga { get; set; }
    public string Situacao { get; set; } = null!;
    public decimal Disponivel { get; set; }
}
