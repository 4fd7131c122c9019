/*
 * Plain data class with no logic. The four AlterouSistemaManutencao fields, a nullable date plus
 * estacao, programa and usuario strings, are not filled by the class itself. IdObra,
 * IndicadorPresenca and SimplesFaturamento are nullable. IdCanalVenda, NumeroLista and
 * VendaEspecial are not, so they default to zero or false when unset.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ComplementoPedidoVenda
    {
        public decimal AcrescimoFinanceiro { get; set; }
        public string BairroFaturamento { get; set; }
        public string CepFaturamento { get; set; }
        public string CidadeFaturamento { get; set; }
        public DateTime? DataAlterouSistemaManutencao { get; set; }
        public string Email { get; set; }
        public string EnderecoFaturamento { get; set; }
        public string EstacaoAlterouSistemaManutencao { get; set; }
        public string EstadoFaturamento { get; set; }
        public int IdCanalVenda { get; set; }
        public int? IdObra { get; set; }
        public IndicadorPresenca? IndicadorPresenca { get; set; }
        public string NumeroComanda { get; set; }
        public string NumeroFaturamento { get; set; }
        public int NumeroLista { get; set; }
        public int NumeroPedido { get; set; }
        public string Placa { get; set; }
        public string ProgramaAlterouSistemaManutencao { get; set; }
        public int SeparadorOid { get; set; }
        public bool? SimplesFaturamento { get; set; }
        public string UsuarioAlterouSistemaManutencao { get; set; }
        public bool VendaEspecial { get; set; }
    }
}
