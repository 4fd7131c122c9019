/*
 * Boleto settlement control: an integration id, an optional follow-up oid, status and status time,
 * client, boleto value, bank code, raw JSON and a note. The history collection starts as an empty
 * list, so a new instance can be added to without a null check.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ControleLiquidacaoBoletoTecnoSpeed
    {
        public int Id { get; set; }
        public int? OidAcompanhamentoBoleto { get; set; }
        public string IdIntegracao { get; set; }
        public DateTime? Data { get; set; }
        public string Status { get; set; }
        public DateTime? DataStatus { get; set; }
        public string Cliente { get; set; }
        public decimal ValorBoleto { get; set; }
        public string JSON { get; set; }
        public string CodigoBanco { get; set; }
        public string Observacao { get; set; }
        public ICollection<ControleLiquidacaoBoletoTecnoSpeedHistorico> ControleLiquidacaoBoletoTecnoSpeedHistoricos { get; set; } = new List<ControleLiquidacaoBoletoTecnoSpeedHistorico>();
    }
}
