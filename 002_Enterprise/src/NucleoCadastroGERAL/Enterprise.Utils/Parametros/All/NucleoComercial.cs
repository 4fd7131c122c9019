/*
 * Adds the NucleoComercial.Geral group to the partial Parametros class as a flat set of static
 * string fields, each holding text identical to its own field name. Because NucleoComercial is
 * declared static partial, other files can add further nested groups to it. Callers reach a key as
 * Parametros.NucleoComercial.Geral.NAME. Nothing here reads or stores a parameter value; only the
 * key text is defined.
 */
namespace Enterprise.Utils
{
    public partial class Parametros
    {


        public static partial class NucleoComercial
        {
            /// <summary>
            /// Fields are static but neither const nor readonly, so callers read them at run time
            /// and pick up a changed value without being rebuilt. Any code may also reassign a
            /// field, and the change is seen process-wide.
            /// </summary>
            public static class Geral
            {
                /// <summary>
                /// Sits ahead of the alphabetical run that begins at
                /// ALIQUOTA_COFINS_ZONA_FRANCA_MANAUS and ends at VERSAO_XML_NFE.
                /// </summary>
                public static string UTILIZA_CAMPO_ORIGEM_ATUALIZADO_CONFORME_SEFAZ = "UTILIZA_CAMPO_ORIGEM_ATUALIZADO_CONFORME_SEFAZ";
                public static string ALIQUOTA_COFINS_ZONA_FRANCA_MANAUS = "ALIQUOTA_COFINS_ZONA_FRANCA_MANAUS";
                public static string ALIQUOTA_ICMS_INTERESTADUAL_PRODUTO_IMPORTADO = "ALIQUOTA_ICMS_INTERESTADUAL_PRODUTO_IMPORTADO";
                public static string ALIQUOTA_PIS_ZONA_FRANCA_MANAUS = "ALIQUOTA_PIS_ZONA_FRANCA_MANAUS";
                /// <summary>
                /// Keys such as this one and CHAVEREFERENCIA run words together, and the key text
                /// keeps that joined spelling rather than an underscored form.
                /// </summary>
                public static string ANOTOLERANCIA = "ANOTOLERANCIA";
                public static string CHAVEREFERENCIA = "CHAVEREFERENCIA";
                public static string CONSOLIDAR_SOMENTE_AUTORIZADOS = "CONSOLIDAR_SOMENTE_AUTORIZADOS";
                public static string CONTA_PAGAR_VINCULADA_CONTA_RECEBER_REPRESENTANTE = "CONTA_PAGAR_VINCULADA_CONTA_RECEBER_REPRESENTANTE";
                public static string DATA_INICIAL_CUSTO_FINANCEIRO = "DATA_INICIAL_CUSTO_FINANCEIRO";
                public static string DIAS_ACOBERTAR_NFE = "DIAS_ACOBERTAR_NFE";
                public static string DIAS_PRORROGAR_ADIANTAMENTO_FRETE = "DIAS_PRORROGAR_ADIANTAMENTO_FRETE";
                public static string FILIAL_CALCULO_ST_CADASTRO_PRODUTO = "FILIAL_CALCULO_ST_CADASTRO_PRODUTO";
                /// <summary>
                /// Bonificação and comissão each have three distinct keys, under FORMA_PAGAMENTO_,
                /// TIPO_DOCUMENTO_PAGAMENTO_ and TPO_PAGAMENTO_. Frete has FORMA_PAGAMENTO_ and
                /// TPO_PAGAMENTO_ keys.
                /// </summary>
                public static string FORMA_PAGAMENTO_BONIFICACAO = "FORMA_PAGAMENTO_BONIFICACAO";
                public static string FORMA_PAGAMENTO_COMISSAO = "FORMA_PAGAMENTO_COMISSAO";
                public static string FORMA_PAGAMENTO_FRETE = "FORMA_PAGAMENTO_FRETE";
                public static string IMPRESSORA_NUMERO_SERIAL = "IMPRESSORA_NUMERO_SERIAL";
                public static string LINGUAGEM_IMPRESSORA_SERIAL_ARGOX = "LINGUAGEM_IMPRESSORA_SERIAL_ARGOX";
                public static string LINGUAGEM_IMPRESSORA_VOLUME_ARGOX = "LINGUAGEM_IMPRESSORA_VOLUME_ARGOX";
                public static string META_VENDAS_DIARIA = "META_VENDAS_DIARIA";
                /// <summary>
                /// The longest key in the group, kept whole and matching its field name character
                /// for character.
                /// </summary>
                public static string MUINTEGRA_DINHEIRO_FECHAMENTO_CAIXA_UTILIZAR_LOCAL_PORTADOR_TIPO_DOCUMENTO = "MUINTEGRA_DINHEIRO_FECHAMENTO_CAIXA_UTILIZAR_LOCAL_PORTADOR_TIPO_DOCUMENTO";
                public static string NOME_ARQ_ETIQUETA_PRODUTO_CONTROLADO = "NOME_ARQ_ETIQUETA_PRODUTO_CONTROLADO";
                public static string NOME_ARQ_ETIQUETA_PRODUTO_NORMAL = "NOME_ARQ_ETIQUETA_PRODUTO_NORMAL";
                public static string NUMERO_TENTATIVAS_NFE = "NUMERO_TENTATIVAS_NFE";
                public static string PAGAMENTO_SOMENTE_AUTORIZADOS = "PAGAMENTO_SOMENTE_AUTORIZADOS";
                public static string PERCENTUAL_MINIMO_RECEBIMENTO_FRETE = "PERCENTUAL_MINIMO_RECEBIMENTO_FRETE";
                public static string PERCENTUAL_SEST_SENAT = "PERCENTUAL_SEST_SENAT";
                public static string PIS_COFINS_PESQUISA = "PIS_COFINS_PESQUISA";
                public static string RECEBE_PROTESTO_SO_AUTORIZADOS = "RECEBE_PROTESTO_SO_AUTORIZADOS";
                public static string SERIE_NOTA_ENTRADA = "SERIE_NOTA_ENTRADA";
                public static string SUBSTITUIR_MARKUP_POR_MARGEM = "SUBSTITUIR_MARKUP_POR_MARGEM";
                public static string TIPO_DOCUMENTO_DESCONTO_NEGOCIACAO = "TIPO_DOCUMENTO_DESCONTO_NEGOCIACAO";
                public static string TIPO_DOCUMENTO_DESCONTO_PAGAMENTO_FRETES = "TIPO_DOCUMENTO_DESCONTO_PAGAMENTO_FRETES";
                public static string TIPO_DOCUMENTO_PAGAMENTO_BONIFICACAO = "TIPO_DOCUMENTO_PAGAMENTO_BONIFICACAO";
                public static string TIPO_DOCUMENTO_PAGAMENTO_COMISSAO = "TIPO_DOCUMENTO_PAGAMENTO_COMISSAO";
                public static string TPO_CONSUMO_EXPLOSIVOS = "TPO_CONSUMO_EXPLOSIVOS";
                public static string TPO_PAGAMENTO_BONIFICACAO = "TPO_PAGAMENTO_BONIFICACAO";
                public static string TPO_PAGAMENTO_COMISSAO = "TPO_PAGAMENTO_COMISSAO";
                public static string TPO_PAGAMENTO_FRETE = "TPO_PAGAMENTO_FRETE";
                public static string UTILIZA_LOTE_PALLET_ETIQUETA_PRODUTO = "UTILIZA_LOTE_PALLET_ETIQUETA_PRODUTO";
                public static string UTILIZAR_CUSTO_MEDIO_ENTRADA_SAIDA_SIMPLIFICADA = "UTILIZAR_CUSTO_MEDIO_ENTRADA_SAIDA_SIMPLIFICADA";
                public static string VENDAAPRAZOSEMORCAMENTO = "VENDAAPRAZOSEMORCAMENTO";
                /// <summary>
                /// Last entry. New keys keep the alphabetical placement and text equal to the field
                /// name.
                /// </summary>
                public static string VERSAO_XML_NFE = "VERSAO_XML_NFE";
            }
        
        
        }


    }
}
