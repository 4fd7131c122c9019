namespace Enterprise.UseCases.CalcularPreco
{
    /// <summary>
    /// Memória do cálculo de preços: expressões (texto) que mostram como cada valor foi obtido.
    /// Um log nulo indica que o valor não teve expressão registrada.
    /// </summary>
    public class MemoriaCalculoPrecos
    {
        /// <summary>Expressão do preço da NF de compra.</summary>
        public string LogPrecoNF { get; set; }

        /// <summary>Expressão do preço de custo.</summary>
        public string LogPrecoCusto { get; set; }

        /// <summary>Expressão do preço margem zero.</summary>
        public string LogPrecoMargemZero { get; set; }

        /// <summary>Expressão do preço de venda.</summary>
        public string LogPrecoVenda { get; set; }

        public string LogPercentualMargemZero { get; set; }

        public string LogBaseCalculoPisCofins { get; set; }

        public string LogBaseCalculoPisCofinsCusto { get; set; }

        public string LogDespNInclusaSemPisCofins { get; set; }

        public string LogValorIcmsDespNIncl { get; set; }

        public string LogValorStDespNIncl { get; set; }

        public string LogValorSubstEntrada { get; set; }

        public string LogValorBaseCalculoSubst { get; set; }

        public string LogCreditoIcms { get; set; }

        public string LogBaseIcms { get; set; }

        public string LogValorPis { get; set; }

        public string LogValorCofins { get; set; }

        public string LogValorPisCusto { get; set; }

        public string LogValorCofinsCusto { get; set; }

        public string LogValorStDespNInclSomarStProduto { get; set; }
    }
}
