/*
 * Returns one Promocao with its client entries, each a DadosPromocaoClienteOutput holding the
 * model plus the client name and CPFCNPJ.
 */
using Enterprise.Models;
using System.Collections.Generic;

namespace Enterprise.UseCases.Oferta.Contratos
{
    public record ListaPromocaoClienteOutput
    {
        public Promocao Promocao { get; set; }
        public List<DadosPromocaoClienteOutput> ListaPromocoesClientes { get; set; }
    }
}
