/*
 * Data holder with no logic: Quantidade may stay null, while PrecoUnitario and PrazoEntregaEmDias
 * default to zero when unset.
 */
using System;

namespace Enterprise.Models
{
    public class RascunhoFornecedorColeta
    {
        public int Oid { get; set; }
        public int FornecedorOid { get; set; }
        public int DetalheColetaOid { get; set; }
        public decimal? Quantidade { get; set; }
        public decimal PrecoUnitario { get; set; }
        public int PrazoEntregaEmDias { get; set; }
    }
}
