/*
 * Defines the data returned when a tax classification is read: a top-level record with codes,
 * description, last-update stamp, CBS/IBS reduction percentages and the related CST, plus optional
 * detail rows.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Erros;

namespace Enterprise.UseCases.ClassificacaoTributaria;

public record ObterClassificacaoTributariaOutput
{
    public string Codigo { get; set; } = default!;

    public string CodigoSituacaoTributaria { get; set; } = default!;

    public string Descricao { get; set; } = default!;

    public DateTime? AtualizadoEm { get; set; }

    public int? AtualizadoPor { get; set; }

    public decimal PercentualReducaoCBS { get; set; }

    public decimal PercentualReducaoIBS { get; set; }

    /// <summary>
    /// Nullable, so a classification may come back with no detail list at all rather than an empty
    /// one.
    /// </summary>
    public List<ClassificacaoTributariaDetalheOutPut>? ClassificacaoTributariaDetalhes { get; set; }

    public SituacaoTributaria? SituacaoTributaria { get; set; }
}

public record ClassificacaoTributariaDetalheOutPut
{
    public int Id { get; set; }

    public decimal PercentualReducaoCBS { get; set; }

    public decimal PercentualReducaoIBS { get; set; }

    public DateTime? DataInicioVigencia { get; set; }

    public DateTime? DataFimVigencia { get; set; }

    public DateTime? AtualizadoEm { get; set; }

    /// <summary>
    /// Unlike the top-level record, which keeps only the updater's id, each detail row carries the
    /// updater as both an id and a display name.
    /// </summary>
    public int? AtualizadoPorOid { get; set; }
    public string? AtualizadoPorNome { get; set; }
}
