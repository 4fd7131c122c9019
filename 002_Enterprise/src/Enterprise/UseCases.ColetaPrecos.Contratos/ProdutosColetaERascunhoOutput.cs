/*
 * Bundles the product lines of a collection with the supplier draft rows in two lists. Both start
 * as null until assigned, and record equality compares the list references, not their contents.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.ColetaPrecos.Contratos
{
    public record ProdutosColetaERascunhoOutput
    {
        private List<DadosProdutosColetaOutput> _dadosProdutosColeta;
        private List<RascunhoFornecedorColetaOutput> _rascunhoFornecedorColeta;
        public List<DadosProdutosColetaOutput> DadosProdutosColeta { get => _dadosProdutosColeta; set => _dadosProdutosColeta = value; }
        public List<RascunhoFornecedorColetaOutput> RascunhoFornecedorColeta { get => _rascunhoFornecedorColeta; set => _rascunhoFornecedorColeta = value; }
    }
}
