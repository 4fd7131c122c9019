/*
 * Holds the criteria for a sales search: lists of Filiais, Vendedores, Clientes and StatusObra, a
 * DataInicial to DataFinal range, the Modelo and Situacao codes, and OidUsuario.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.Obra
{
    public record BuscarVendaAcompanhamentoObraInput
    {
        // Busca de Vendas
        public List<string> Filiais { get; set; }
        public List<string> Vendedores { get; set; }
        public List<int> Clientes { get; set; }
        /// <summary>
        /// The entries are int?, so the list can hold null alongside numeric statuses.
        /// </summary>
        public List<int?> StatusObra { get; set; }
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public int Modelo { get; set; }
        public int Situacao { get; set; }
        public int OidUsuario { get; set; }
    }
}
