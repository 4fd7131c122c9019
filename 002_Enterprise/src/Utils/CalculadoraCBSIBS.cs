using System;
using Enterprise.Models;

namespace Enterprise.Utils
{
    /// <summary>
    /// Classe utilit&#xE1;ria para c&#xE1;lculos de impostos CBS e IBS
    /// </summary>
    public static class CalculadoraCBSIBS
    {
        /// <summary>
        /// Rates keep 4 decimals and money values keep 2. Math.Round and decimal.Round both use
        /// banker's rounding here, so 2.345 becomes 2.34.
        /// </summary>
        private const int DECIMAIS_ALIQUOTAS = 4;
        private const int DECIMAIS_VALORES = 2;

        /// <summary>
        /// Calcula a aliquota efetiva de impostos com base em uma al&#xED;quota base e percentuais de redu&#xE7;&#xE3;o.
        /// </summary>
        public static decimal CalcularAliquotaEfetiva(decimal? aliquota, decimal? percReducaoAliquota, decimal? percentualRedutor = 0)
        {
            // Null inputs count as zero, so a null rate gives 0 and null percentages apply no
            // reduction. The reductions multiply rather than add: 10 with 60% and 0% gives 10 ×
            // 0.4 × 1 = 4.0000, and two 50% cuts leave 25% of the rate.
            return Math.Round(aliquota.GetValueOrDefault() * (1 - (percReducaoAliquota.GetValueOrDefault() / 100)) * (1 - (percentualRedutor.GetValueOrDefault() / 100)), DECIMAIS_ALIQUOTAS);
        }

        /// <summary>
        /// Calcula o valor do imposto com base na base de c&#xE1;lculo, al&#xED;quota e valor do diferimento.
        /// </summary>
        public static decimal CalcularValorImposto(decimal? baseCalculo, decimal? aliquota, decimal? valorDiferimento = 0)
        {
            // Only the gross tax is rounded to cents, before the deferral is subtracted. The
            // result is not floored at zero. Example: 1000 × 0.9 / 100 = 9.00, minus a deferral of
            // 3.60, gives 5.40.
            return Math.Round(baseCalculo.GetValueOrDefault() * aliquota.GetValueOrDefault() / 100, DECIMAIS_VALORES) - valorDiferimento.GetValueOrDefault();
        }

        /// <summary>
        /// Calcula a aliquota do imposto com base na base do cálculo e no valor do imposto.
        /// </summary>
        public static decimal CalcularAliquotaImpostoPorValor(decimal? baseCalculo, decimal? valorImposto, decimal? valorDiferimento = 0)
        {
            // A lifted comparison with null is false, so a null, zero or negative base returns 0
            // instead of dividing. The deferral is added back before dividing: (5.40 + 3.60) /
            // 1000 × 100 = 0.9000.
            if (!(baseCalculo > 0))
                return 0;

            return Math.Round(((valorImposto.GetValueOrDefault() + valorDiferimento.GetValueOrDefault()) / baseCalculo.Value) * 100, DECIMAIS_ALIQUOTAS);
        }

        /// <summary>
        /// Calcula a aliquota do diferimento com base na base do cálculo e no valor do diferimento.
        /// </summary>
        public static decimal CalcularAliquotaDiferimentoPorValor(decimal? baseCalculo, decimal? valorDiferimento)
        {
            // The same null, zero and negative guard as above. Example: 3.60 / 1000 × 100 =
            // 0.3600.
            if (!(baseCalculo > 0))
                return 0;

            return Math.Round((valorDiferimento.GetValueOrDefault() / baseCalculo.Value) * 100, DECIMAIS_ALIQUOTAS);
        }

        /// <summary>
        /// Calcula o valor do diferimento para um determinado imposto
        /// </summary>
        public static decimal CalcularValorDiferimento(decimal? baseCalculo, decimal? percDiferimento, decimal? aliquota)
        {
            // The base is rounded to cents before multiplying. Argument order does not matter for
            // the helper, which only multiplies. Example: base 1000, rate 0.9, deferral 40% gives
            // 0.36%, and 1000 × 0.36 × 0.01 = 3.60.
            return Math.Round((Math.Round(baseCalculo.GetValueOrDefault(), 2)) * CalcularPercentualEfetivoDiferimento(aliquota.GetValueOrDefault(), percDiferimento.GetValueOrDefault()) * 0.01m, 2);
        }

        /// <summary>
        /// Calcula o percentual efetivo de um diferimento com a aliquota e o percentual de diferimento
        /// </summary>
        public static decimal CalcularPercentualEfetivoDiferimento(decimal percentualAliquota, decimal percentualReducaoParaDiferimento)
        {
            // The product of two percentages stays a percentage: 0.9 × 40 × 0.01 = 0.3600.
            return decimal.Round(percentualAliquota * percentualReducaoParaDiferimento * 0.01m, 4);
        }

        /// <summary>
        /// Calcula o valor do imposto descontando o valor do diferimento
        /// </summary>
        public static decimal CalcularAliquotaImpostoComDiferimento(decimal? valorBaseCalculoCBSIBS, decimal? percentualAliquota, decimal? valorDiferimento)
        {
            // The base and the deferral are each rounded to cents before subtracting, and the
            // result is a money amount: 1000 × 0.9 × 0.01 − 3.60 = 5.40.
            return decimal.Round(Math.Round(valorBaseCalculoCBSIBS.GetValueOrDefault(), 2) * percentualAliquota.GetValueOrDefault() * 0.01m - Math.Round(valorDiferimento.GetValueOrDefault(), 2), 2);
        }

        /// <summary>
        /// Calcula o valor total de um imposto monofasico com base na quantidade de unidades tributadas e no valor unitário do imposto
        /// </summary>
        public static decimal CalcularValorMonofasico(decimal? quantidadeTributada, decimal? percentualAdRem)
        {
            // Quantity times the per-unit amount, rounded to cents: 12.5 × 0.333 = 4.1625, which
            // becomes 4.16.
            return Math.Round(quantidadeTributada.GetValueOrDefault() * percentualAdRem.GetValueOrDefault(), 2);
        }

        /// <summary>
        /// Calcula valores de CBS/IBS/diferimentos em um DTO DadosItemTributos (que transita com os dados de item do
        /// documento até o core).
        /// Regras:
        /// - Para CST 515: diferimento calculado sobre a aliquota efetiva
        /// - Para CST 510: diferimento aplicado como redução da aliquota
        /// - Para demais: sem diferimento
        /// </summary>
        public static void CalcularCBSIBSDadosItemTributo(DadosItemTributos itemTributos)
        {
            // These are exact string matches. A null or padded CST falls to the branch without
            // deferral.
            if (itemTributos.CSTCBSIBS == "510" || itemTributos.CSTCBSIBS == "515")
            {
                // Quando o regime especifica de fazer os diferimentos na base ou na aliquota
                if (itemTributos.CSTCBSIBS == "515")
                {
                    // Cálculo para aliquota efetiva de cada imposto
                    itemTributos.AliquotaEfetivaCBS = CalcularAliquotaEfetiva(itemTributos.PercentualCBS, itemTributos.PercentualReducaoAliquotaCBS);
                    itemTributos.AliquotaEfetivaEstado = CalcularAliquotaEfetiva(itemTributos.PercentualIBSEstado, itemTributos.PercentualReducaoAliquotaEstado);
                    itemTributos.AliquotaEfetivaMunicipio = CalcularAliquotaEfetiva(itemTributos.PercentualIBSMunicipio, itemTributos.PercentualReducaoAliquotaMunicipio);

                    // Calculo do valor de diferimento com base na aliquota efetiva de acordo com a formula de calculo:
                    itemTributos.ValorDiferimentoCBS = CalcularValorDiferimento(itemTributos.ValorBaseCalculoCBSIBS, itemTributos.PercentualDiferimentoCBS, itemTributos.AliquotaEfetivaCBS);
                    // These read the effective rates assigned just above, so the rate lines must
                    // run first. The tax lines below in turn read these deferrals.
                    itemTributos.ValorDiferimentoEstado = CalcularValorDiferimento(itemTributos.ValorBaseCalculoCBSIBS, itemTributos.PercentualDiferimentoEstado, itemTributos.AliquotaEfetivaEstado);
                    itemTributos.ValorDiferimentoMunicipio = CalcularValorDiferimento(itemTributos.ValorBaseCalculoCBSIBS, itemTributos.PercentualDiferimentoMunicipio, itemTributos.AliquotaEfetivaMunicipio);

                    // Calcula os valores de tributos com base na aliquota efetiva, calculo que já realiza o desconto do diferimento de acordo com a formula do cálculo:
                    itemTributos.ValorCBS = CalcularValorImposto(itemTributos.ValorBaseCalculoCBSIBS, itemTributos.AliquotaEfetivaCBS, itemTributos.ValorDiferimentoCBS);
                    itemTributos.ValorIBSEstado = CalcularValorImposto(itemTributos.ValorBaseCalculoCBSIBS, itemTributos.AliquotaEfetivaEstado, itemTributos.ValorDiferimentoEstado);
                    itemTributos.ValorIBSMunicipio = CalcularValorImposto(itemTributos.ValorBaseCalculoCBSIBS, itemTributos.AliquotaEfetivaMunicipio, itemTributos.ValorDiferimentoMunicipio);
                }
                else
                {
                    // Cálculo para aliquota efetiva de cada imposto
                    itemTributos.AliquotaEfetivaCBS = CalcularAliquotaEfetiva(itemTributos.PercentualCBS, itemTributos.PercentualDiferimentoCBS);
                    // In CST 510 the deferral percentage is passed as the reduction, and the
                    // PercentualReducaoAliquota fields are not used. Rate 0.9 with 40% deferral
                    // gives 0.5400.
                    itemTributos.AliquotaEfetivaEstado = CalcularAliquotaEfetiva(itemTributos.PercentualIBSEstado, itemTributos.PercentualDiferimentoEstado);
                    itemTributos.AliquotaEfetivaMunicipio = CalcularAliquotaEfetiva(itemTributos.PercentualIBSMunicipio, itemTributos.PercentualDiferimentoMunicipio);

                    // Calculo do valor de diferimento com base no percentual da dedução aplicado na ALIQUOTA
                    itemTributos.ValorDiferimentoCBS = CalcularValorDiferimento(itemTributos.ValorBaseCalculoCBSIBS, itemTributos.PercentualDiferimentoCBS, itemTributos.PercentualCBS);
                    itemTributos.ValorDiferimentoEstado = CalcularValorDiferimento(itemTributos.ValorBaseCalculoCBSIBS, itemTributos.PercentualDiferimentoEstado, itemTributos.PercentualIBSEstado);
                    itemTributos.ValorDiferimentoMunicipio = CalcularValorDiferimento(itemTributos.ValorBaseCalculoCBSIBS, itemTributos.PercentualDiferimentoMunicipio, itemTributos.PercentualIBSMunicipio);


                    // Calcula os valores de tributos com base na aliquota cheia, descontando o valor do diferimento ja calculado
                    itemTributos.ValorCBS = CalcularValorImposto(itemTributos.ValorBaseCalculoCBSIBS, itemTributos.PercentualCBS, itemTributos.ValorDiferimentoCBS);
                    // The full rate minus the deferral matches base × effective rate: 9.00 − 3.60
                    // = 5.40 = 1000 × 0.54%.
                    itemTributos.ValorIBSEstado = CalcularValorImposto(itemTributos.ValorBaseCalculoCBSIBS, itemTributos.PercentualIBSEstado, itemTributos.ValorDiferimentoEstado);
                    itemTributos.ValorIBSMunicipio = CalcularValorImposto(itemTributos.ValorBaseCalculoCBSIBS, itemTributos.PercentualIBSMunicipio, itemTributos.ValorDiferimentoMunicipio);
                }
            }
            else
            {
                // Cálculo para aliquota efetiva de cada imposto
                itemTributos.AliquotaEfetivaCBS = CalcularAliquotaEfetiva(itemTributos.PercentualCBS, itemTributos.PercentualReducaoAliquotaCBS);
                // The explicit zeros overwrite deferrals left on the same DTO by an earlier call.
                itemTributos.ValorDiferimentoCBS = 0;
                itemTributos.AliquotaEfetivaEstado = CalcularAliquotaEfetiva(itemTributos.PercentualIBSEstado, itemTributos.PercentualReducaoAliquotaEstado);
                itemTributos.ValorDiferimentoEstado = 0;
                itemTributos.AliquotaEfetivaMunicipio = CalcularAliquotaEfetiva(itemTributos.PercentualIBSMunicipio, itemTributos.PercentualReducaoAliquotaMunicipio);
                itemTributos.ValorDiferimentoMunicipio = 0;

                // Calcula os valores de tributos com base na aliquota efetiva, sem diferimento
                itemTributos.ValorCBS = CalcularValorImposto(itemTributos.ValorBaseCalculoCBSIBS, itemTributos.AliquotaEfetivaCBS, itemTributos.ValorDiferimentoCBS);
                itemTributos.ValorIBSEstado = CalcularValorImposto(itemTributos.ValorBaseCalculoCBSIBS, itemTributos.AliquotaEfetivaEstado, itemTributos.ValorDiferimentoEstado);
                itemTributos.ValorIBSMunicipio = CalcularValorImposto(itemTributos.ValorBaseCalculoCBSIBS, itemTributos.AliquotaEfetivaMunicipio, itemTributos.ValorDiferimentoMunicipio);
            }

            // Totalizadores
            itemTributos.ValorIBS = itemTributos.ValorIBSEstado + itemTributos.ValorIBSMunicipio;
        }

        /// <summary>
        /// This reads ValorCBS and the IBS values, so it must run after
        /// CalcularCBSIBSDadosItemTributo. Any type above 4 zeroes all three rates and values,
        /// keeping them only in the Governamental fields. A second call copies the already
        /// concentrated values.
        /// </summary>
        public static void GerarValoresOrgaoPublicoDadosItemTributo(int tipoEnteGovernamental, DadosItemTributos dadosItemTributos)
        {
            // Zero or negative types reset only the Governamental fields. The rates and values
            // stay as they are.
            if (tipoEnteGovernamental > 0)
            {
                // These copies must come before the overwrites below, because each sum reads them.
                dadosItemTributos.AliquotaGovernamentalCBS = dadosItemTributos.PercentualCBS;
                dadosItemTributos.ValorTributoGovernamentalCBS = dadosItemTributos.ValorCBS;
                dadosItemTributos.AliquotaGovernamentalEstado = dadosItemTributos.PercentualIBSEstado;
                dadosItemTributos.ValorTributoGovernamentalEstado = dadosItemTributos.ValorIBSEstado;
                dadosItemTributos.AliquotaGovernamentalMunicipio = dadosItemTributos.PercentualIBSMunicipio;
                dadosItemTributos.ValorTributoGovernamentalMunicipio = dadosItemTributos.ValorIBSMunicipio;
            

                // Tipo 1 concentra o total na CBS; demais zeram
                dadosItemTributos.PercentualCBS = tipoEnteGovernamental == 1 ? dadosItemTributos.AliquotaGovernamentalCBS + dadosItemTributos.AliquotaGovernamentalEstado + dadosItemTributos.AliquotaGovernamentalMunicipio : 0;
                // CBS 0.9/9.00, Estado 0.1/1.00 and Municipio 0/0 with type 1 give CBS 1.0/10.00
                // and zero on both IBS fields.
                dadosItemTributos.ValorCBS = tipoEnteGovernamental == 1 ? dadosItemTributos.ValorTributoGovernamentalCBS + dadosItemTributos.ValorTributoGovernamentalEstado + dadosItemTributos.ValorTributoGovernamentalMunicipio : 0;

                // Tipos 2 e 3 concentram o total no IBS Estado; demais zeram
                dadosItemTributos.PercentualIBSEstado = (tipoEnteGovernamental == 2 || tipoEnteGovernamental == 3) ? dadosItemTributos.AliquotaGovernamentalCBS + dadosItemTributos.AliquotaGovernamentalEstado + dadosItemTributos.AliquotaGovernamentalMunicipio : 0;
                dadosItemTributos.ValorIBSEstado = (tipoEnteGovernamental == 2 || tipoEnteGovernamental == 3) ? dadosItemTributos.ValorTributoGovernamentalCBS + dadosItemTributos.ValorTributoGovernamentalEstado + dadosItemTributos.ValorTributoGovernamentalMunicipio : 0;

                // Tipo 4 concentra o total no IBS Municipio; demais zeram
                dadosItemTributos.PercentualIBSMunicipio = tipoEnteGovernamental == 4 ? dadosItemTributos.AliquotaGovernamentalCBS + dadosItemTributos.AliquotaGovernamentalEstado + dadosItemTributos.AliquotaGovernamentalMunicipio : 0;
                dadosItemTributos.ValorIBSMunicipio = tipoEnteGovernamental == 4 ? dadosItemTributos.ValorTributoGovernamentalCBS + dadosItemTributos.ValorTributoGovernamentalEstado + dadosItemTributos.ValorTributoGovernamentalMunicipio : 0;

                // Totalizadores
                dadosItemTributos.ValorIBS = dadosItemTributos.ValorIBSEstado + dadosItemTributos.ValorIBSMunicipio;
                
            }
            else
            {
                // Zera todos os campos caso o tipo de ente não seja informado
                dadosItemTributos.AliquotaGovernamentalCBS = 0;
                dadosItemTributos.ValorTributoGovernamentalCBS = 0;
                dadosItemTributos.AliquotaGovernamentalEstado = 0;
                dadosItemTributos.ValorTributoGovernamentalEstado = 0;
                dadosItemTributos.AliquotaGovernamentalMunicipio = 0;
                dadosItemTributos.ValorTributoGovernamentalMunicipio = 0;
            }
        }
    }
}
