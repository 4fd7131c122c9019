/*
 * Returns one Promocao together with its plan entries, each a DadosFormaPagamentoOutput carrying
 * the model and its names.
 */
using Enterprise.Models;
using System.Collections.Generic;

namespace Enterprise.UseCases.Oferta.Contratos
{
    public record ListaFormaPagamentoOutput
    {
        public Promocao Promocao { get; set; }
        public List<DadosFormaPagamentoOutput> ListaPromocoesPlano { get; set; }

    }
}
