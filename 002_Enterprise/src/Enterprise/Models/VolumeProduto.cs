/*
 * Describes one volume of a product: its product code, item number, type, decimal quantity,
 * identification text and the DateTime it was registered.
 */
using System;

namespace Enterprise.Models
{
   public class VolumeProduto
   {
      public string CodigoProduto { get; set; }
      public DateTime DataCadastro { get; set; }
      public string Descricao { get; set; }
      public string Identificacao { get; set; }
      public int ItemVolume { get; set; }
      public decimal QuantidadeVolume { get; set; }
      public string TipoVolume { get; set; }
   }
}
