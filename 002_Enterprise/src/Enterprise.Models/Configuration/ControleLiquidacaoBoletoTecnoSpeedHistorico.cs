/*
 * Single status entry of a boleto settlement control, linked by id and by reference to its parent,
 * with an optional time and a note.
 */
using System;

namespace Enterprise.Models
{
    public class ControleLiquidacaoBoletoTecnoSpeedHistorico
    {
        public int Id { get; set; }
        public int IdControleLiquidacaoBoletoTecnoSpeed { get; set; }
        public string Status { get; set; }
        public DateTime? DataStatus { get; set; }
        public string Observacao { get; set; }
        public ControleLiquidacaoBoletoTecnoSpeed ControleLiquidacaoBoletoTecnoSpeed { get; set; }
    }
}
