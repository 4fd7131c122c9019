/*
 * Declares two data classes made only of public get/set properties, with no methods or
 * constructors. One holds a starting balance for a product code and branch, and the other is a
 * wide row of branch, product, supplier, stock quantity and limit, unit and text fields.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.Estoque.PosicaoFisicaEstoque;

/// <summary>
/// No constructor or initializer sets CodigoProduto or Filial, so a new instance holds null in both
/// until they are assigned.
/// </summary>
public sealed class SaldoRentabilidade
{
    public string CodigoProduto { get; set; }
    public string Filial { get; set; }
    public decimal SaldoInicio { get; set; }
}

/// <summary>
/// Only CodigoFilial, NomeFilial, NomeFornecedor and CodigoFornecedor are declared nullable. The
/// other strings have no initializer either, so they also read null until set.
/// </summary>
public sealed class ObjetoFinal
{
    public string? CodigoFilial { get; set; }
    public string? NomeFilial { get; set; }
    public decimal QuantidadeEstoque { get; set; }
    public decimal Estestrate { get; set; }
    public string CodigoProduto { get; set; }
    public string Localizacao { get; set; }
    public decimal QuantidadeReservada { get; set; }
    public string ClasseProduto { get; set; }
    public int? CodigoFornecedor { get; set; }
    public string CodigoInterno { get; set; }
    public string Descricao { get; set; }
    public string Unidade { get; set; }
    public decimal FatorConversao { get; set; }
    public string Dv { get; set; }
    public string DescricaoLonga { get; set; }
    public string? NomeFornecedor { get; set; }
    public decimal EstoqueFisico { get; set; }
    public decimal EstResPedCli { get; set; }
    public decimal EstoqueDepositoTerceiro { get; set; }
    public decimal EstoqueMaximo { get; set; }
    public decimal EstoqueMinimo { get; set; }
    public decimal PesoUnitario { get; set; }
    public decimal Qtd2Unidade { get; set; }
    public string LocalFisico { get; set; }
    public decimal ControleValidade { get; set; }
    public string Remover { get; set; }
    public string Quebra { get; set; }
    public string ClasseOuFornecedor { get; set; }
}
