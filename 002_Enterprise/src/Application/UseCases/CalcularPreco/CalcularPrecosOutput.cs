using System.Collections.Generic;

namespace Enterprise.UseCases.CalcularPreco
{
    /// <summary>
    /// Output do cálculo de preços
    /// </summary>
    public record CalcularPrecosOutput
    {
        /// <summary>
        /// Código do produto
        /// </summary>
        public string CodigoProduto { get; set; } = "";
        
        /// <summary>
        /// Preço da NF de compra utilizado no cálculo
        /// </summary>
        public decimal PrecoNFCompra { get; set; }
        
        /// <summary>
        /// Preço de custo calculado
        /// </summary>
        public decimal PrecoCusto { get; set; }
        
        /// <summary>
        /// Preço margem zero calculado
        /// </summary>
        public decimal PrecoMargemZero { get; set; }
        
        /// <summary>
        /// Preço de venda calculado
        /// </summary>
        public decimal PrecoVenda { get; set; }
        
        /// <summary>
        /// Crédito de ICMS
        /// </summary>
        public decimal CreditoIcms { get; set; }
        
        /// <summary>
        /// IPI de venda calculado
        /// </summary>
        public decimal IpiVenda { get; set; }
        
        /// <summary>
        /// Indica se apurou IPI efetivo
        /// </summary>
        public bool ApuraIpiEfetivo { get; set; }
        
        /// <summary>
        /// Indica se apurou custo efetivo
        /// </summary>
        public bool ApuraIpiCustoEfetivo { get; set; }
        
        /// <summary>
        /// Tratar redução efetiva
        /// </summary>
        public bool TratarReducaoEfetivo { get; set; }
        
        /// <summary>
        /// Tratar PIS COFINS no custo
        /// </summary>
        public bool AbaterPisCofinsNoCusto { get; set; }
        
        /// <summary>
        /// Tratar ICMS no custo
        /// </summary>
        public bool AbaterIcmsNoCusto { get; set; }
        
        /// <summary>
        /// Abater ICMS na base PIS e COFINS
        /// </summary>
        public bool AbaterIcmsNaBasePisCofins { get; set; }
        
        /// <summary>
        /// Alíquota PIS
        /// </summary>
        public decimal AliquotaPis { get; set; }
        
        /// <summary>
        /// Alíquota COFINS
        /// </summary>
        public decimal AliquotaCofins { get; set; }
        
        /// <summary>
        /// Percentual margem zero
        /// </summary>
        public decimal PercentualMargemZero { get; set; }
        
        /// <summary>
        /// Percentual de desconto em cascata
        /// </summary>
        public decimal PercDescontoEmCascata { get; set; }
        
        /// <summary>
        /// Valor de substituição de entrada
        /// </summary>
        public decimal ValorSubstEntrada { get; set; }
        
        /// <summary>
        /// Valor base cálculo substituição
        /// </summary>
        public decimal ValorBaseCalculoSubst { get; set; }
        
        /// <summary>
        /// ST do despesa não incluso no preço
        /// </summary>
        public decimal ValorStDespNIncl { get; set; }
        
        /// <summary>
        /// ST do despesa não incluso no preço que vai para o custo
        /// </summary>
        public decimal ValorStDespNInclSomarStProduto { get; set; }
        
        /// <summary>
        /// ICMS de despesas não inclusas
        /// </summary>
        public decimal ValorIcmsDespNIncl { get; set; }
        
        /// <summary>
        /// PIS calculado
        /// </summary>
        public decimal Pis { get; set; }
        
        /// <summary>
        /// COFINS calculado
        /// </summary>
        public decimal Cofins { get; set; }
        
        /// <summary>
        /// Base de cálculo de PIS e COFINS
        /// </summary>
        public decimal BaseCalculoPisCofins { get; set; }
        
        /// <summary>
        /// Valor de PIS
        /// </summary>
        public decimal ValorPis { get; set; }
        
        /// <summary>
        /// Valor de COFINS
        /// </summary>
        public decimal ValorCofins { get; set; }
        
        /// <summary>
        /// Base de cálculo de PIS e COFINS no custo
        /// </summary>
        public decimal BaseCalculoPisCofinsCusto { get; set; }
        
        /// <summary>
        /// Valor de PIS no custo
        /// </summary>
        public decimal ValorPisCusto { get; set; }
        
        /// <summary>
        /// Valor de COFINS no custo
        /// </summary>
        public decimal ValorCofinsCusto { get; set; }
        
        /// <summary>
        /// Valor de frete não incluso no cálculo da ST
        /// </summary>
        public decimal ValorAbaterValorFreteNInclusoNoCalculoDaST { get; set; }
        
        /// <summary>
        /// Descrição do produto
        /// </summary>
        public string DescricaoProduto { get; set; } = "";
        
        /// <summary>
        /// Memória de cálculo
        /// </summary>
        public MemoriaCalculoPrecos MemoriaCalculo { get; set; } = new MemoriaCalculoPrecos();
        
        /// <summary>
        /// Composições calculadas
        /// </summary>
        public List<ItemComposicao> ComposicoesCalculadas { get; set; } = new List<ItemComposicao>();
    }
}
