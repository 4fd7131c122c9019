/*
 * Holds a product classification as plain get/set properties with no logic. Analitico and Ativa
 * are nullable, so null is distinct from false. The commission, CFEM and maximum-discount
 * percentages are non-nullable decimals that default to zero, and AtualizadoEm defaults to
 * DateTime.MinValue.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ClassificacaoProduto
    {
        public bool? Analitico { get; set; }
        public bool? Ativa { get; set; }
        public DateTime AtualizadoEm { get; set; }
        public string Classificacao { get; set; }
        public string DescricaoClassificacao { get; set; }
        public string DescricaoDetalhada { get; set; }
        public int ID { get; set; }
        public bool NaoEstaSendoUtilizado { get; set; }
        public bool PagaComissaoIndicadoresOferta { get; set; }
        public bool ParticipaCFEM { get; set; }
        public decimal PercentualCFEM { get; set; }
        public decimal PercentualComissao { get; set; }
        public decimal PercentualDeDescontoMaximoParaGerente { get; set; }
        public decimal PercentualDeDescontoMaximoParaVendedor { get; set; }
        public int PrioridadeDeEntrega { get; set; }
        public string Similiaridade { get; set; }
    }
}
