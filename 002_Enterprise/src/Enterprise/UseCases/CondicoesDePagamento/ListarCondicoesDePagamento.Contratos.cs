/*
 * Request and response shapes for listing payment conditions: an option code and a branch go in,
 * and a list of conditions comes out, each with an id, a name and an optional default rate.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.CondicoesDePagamento
{
    public class CondicaoPagamentoInput
    {
        /// <summary>
        /// 0 - geral, 1 - venda sem pedido (taxa padrão), 2 - configuração, 3 - checkout da pré-venda
        /// </summary>
        public int Opcao { get; set; }

        public int FilialOID { get; set; }
    }

    public class ListarCondicoesDePagamentoOutPut
    {
        public List<CondicaoPagamentoOutPut> FormasPagamentos { get; set; }
    }

    public class CondicaoPagamentoOutPut
    {
        public int Oid { get; set; }

        public string Nome { get; set; }

        /// <summary>
        /// Nullable, so a condition can come back with no default rate at all.
        /// </summary>
        public int? TaxaPadrao { get; set; }
    }
}
