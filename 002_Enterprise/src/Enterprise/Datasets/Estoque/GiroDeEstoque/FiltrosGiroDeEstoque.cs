/*
 * Holds filter values as a record: five arrays of codes, three optional start and end date pairs,
 * a movement location, a quantity unit and six string settings. Record equality compares the
 * arrays by reference, not by contents.
 */
using System;

namespace Enterprise.Datasets.Estoque.GiroDeEstoque;

public record FiltrosGiroDeEstoque
{
    /// <summary>
    /// default! leaves each array null until it is set, so readers must still check for null.
    /// </summary>
    public string[] Filiais { get; set; } = default!;

    public int[] Fornecedores { get; set; } = default!;

    public string[] Classes { get; set; } = default!;

    public string[] Compradores { get; set; } = default!;

    public int[] Disponibilidades { get; set; } = default!;

    /// <summary>
    /// Each period is a nullable pair; nothing here checks that both halves are set or that the
    /// start comes before the end.
    /// </summary>
    public DateTime? DataInicialPrimeiroPeriodo { get; set; }

    public DateTime? DataFinalPrimeiroPeriodo { get; set; }

    public DateTime? DataInicialSegundoPeriodo { get; set; }
    
    public DateTime? DataFinalSegundoPeriodo { get; set; }

    public DateTime? DataInicialTerceiroPeriodo { get; set; }

    public DateTime? DataFinalTerceiroPeriodo { get; set; }

    public GiroDeEstoqueDataSet.LocaisDeMovimentacao LocalDeMovimentacao { get; set; }

    public int UnidadeDasQuantidades { get; set; }

    /// <summary>
    /// These settings are strings, not bools, and also start as null through default!.
    /// </summary>
    public string AnalisarApenasProdutosComMovimentacao { get; set; } = default!;

    public string ConsiderarApenasProdutosQueParticipamDaSugestaoNoCD { get; set; } = default!;

    public string CentroDeDistribuicaoCD { get; set; } = default!;

    public string SomarReservaPedidoNaoFaturadoAQuantidadeAtualGeral { get; set; } = default!;

    public string ImprimirDescricaoLonga { get; set; } = default!;

    public string ImprimirQuantReservaOrcEQuantPedidosFaturados { get; set; } = default!;
}
