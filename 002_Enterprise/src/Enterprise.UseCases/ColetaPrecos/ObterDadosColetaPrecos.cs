using Microsoft.EntityFrameworkCore;
using Enterprise.Models;
using Enterprise.UseCases.ColetaPrecos.Contratos;

namespace Enterprise.UseCases.ColetaPrecos;


public record ObterDadosColetaPrecosOutput
{
    public required HistoricoRecadoOutput HistoricoRecado { get; set; }
    public required DadosDoFornecedorColetaOutput DadosDoFornecedorColeta { get; set; }
    public required ProdutosColetaERascunhoOutput ProdutosColetaERascunho { get; set; }
    public required string Contato { get; set; }
}
