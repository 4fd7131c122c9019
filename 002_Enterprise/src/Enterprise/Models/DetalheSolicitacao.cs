/*
 * Flat request-detail line that keeps category, code, name, unit, currency, situation, budgeted
 * item and request as text. It adds an int Insumo, quantity, value, an optional delivery date and
 * an Ordem separate from Oid.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class DetalheSolicitacao
    {
        public string Categoria { get; set; }
        public string Codigo { get; set; }
        public DateTime? DataEntrega { get; set; }
        public int Insumo { get; set; }
        public string ItemOrcado { get; set; }
        public string Moeda { get; set; }
        public string Nome { get; set; }
        public string Observacao { get; set; }
        public int Oid { get; set; }
        public int Ordem { get; set; }
        public decimal Quantidade { get; set; }
        public string Situacao { get; set; }
        public string Solicitacao { get; set; }
        public string Unidade { get; set; }
        public decimal Valor { get; set; }
    }
}
