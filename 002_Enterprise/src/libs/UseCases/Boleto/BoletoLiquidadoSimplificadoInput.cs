/*
 * Models the JSON payload shown in the comment below as a top-level record holding the
 * notification kind and send time, plus a nested TituloInfo with the title's status, integration
 * id, TituloNossoNumero and payment details.
 */
namespace Enterprise.UseCases.Boleto
{
    public record BoletoLiquidadoSimplificadoInput
    {
        /*
               {
            "TipoWH": "BOLETO_LIQUIDADO_SIMPLIFICADO",
            "DataHoraEnvio": "18/08/2022 16:46:40",
            "Titulo": {
            "Situacao": "LIQUIDADO",
            "Idintegracao": "23",
            "CedenteId": "28",
            "Parcelamento": "0",
            "PagamentoData": "18/08/2022",
            "TituloFormaEmissao": "Segunda",
            "TituloNossoNumero": "000000000000002",
            "PagamentoValorPago": "114,20",
            "PagamentoDataCredito": "18/08/2022",
            }
        }
        */

        public string TipoWH { get; set; }
        public string DataHoraEnvio { get; set; }
        public TituloInfo Titulo { get; set; }

        /// <summary>
        /// Only six of the sample's Titulo fields have properties here; CedenteId, Parcelamento and
        /// TituloFormaEmissao have none.
        /// </summary>
        public record TituloInfo
        {
            public string Situacao { get; set; }
            public string Idintegracao { get; set; }
            public string PagamentoData { get; set; }
            public string TituloNossoNumero { get; set; }
            /// <summary>
            /// Kept as text such as 114,20 with a comma decimal, and the dates around it are
            /// day-first strings such as 18/08/2022.
            /// </summary>
            public string PagamentoValorPago { get; set; }
            public string PagamentoDataCredito { get; set; }
        }


    }
}
