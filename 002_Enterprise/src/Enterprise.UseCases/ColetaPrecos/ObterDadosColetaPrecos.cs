/*
 * Groups the results of a price-collection lookup into one record: message history, supplier data,
 * products with drafts, and a required contact.
 */
using Microsoft.EntityFrameworkCore;
using Enterprise.Models;
using Enterprise.UseCases.ColetaPrecos.Contratos;

namespace Enterprise.UseCases.ColetaPrecos;


public record ObterDadosColetaPrecosOutput
{
    public HistoricoRecadoOutput HistoricoRecado { get; set; }
    public DadosDoFornecedorColetaOutput DadosDoFornecedorColeta { get; set; }
    public ProdutosColetaERascunhoOutput ProdutosColetaERascunho { get; set; }
    public required string Contato { get; set; }
}
