/*
 * Defines string keys as public members of nested static classes, grouped first by module
 * (ContasPagar, ContasReceber, SistemaVendas) and then by a second level such as Empresa, Filial,
 * Fornecedor or Usuario. Almost every value comes from the member's own identifier through nameof,
 * so the key text follows the code name when a member is renamed with a refactoring tool. Under
 * ContasPagar and ContasReceber the values are static fields, set by initializers when each nested
 * class is first touched. Under SistemaVendas they are compile-time constants. Nothing here reads,
 * stores or checks a setting; these members only supply the key text, reached by full path such as
 * Parametros.ContasPagar.Empresa.ARQUIVO_AGENDAMENTO_CP.
 */
namespace Enterprise.Utils
{
    public partial class Parametros
    {
        #region Modulo ContasPagar

        /// <summary>
        /// Splits the ContasPagar keys into seven nested classes: CaixaConta, Empresa, Filial,
        /// Fornecedor, Geral, PessoaBancaria and Usuario. The class a key sits in never enters its
        /// value, so two members with the same identifier in different groups would hold the same
        /// text.
        /// </summary>
        public static class ContasPagar
        {
            #region Parametros

            /// <summary>
            /// Holds one key. Every nested class in this module declares its members in the same
            /// way: a public static string set from nameof and ToUpper.
            /// </summary>
            public static class CaixaConta
            {
                /// <summary>
                /// nameof gives the identifier text at compile time, and ToUpper runs once when
                /// CaixaConta's static fields are initialized. ToUpper with no argument uses the
                /// current culture, but culture only affects lowercase letters. This identifier has
                /// none, so the stored value is exactly
                /// "AGEND_ELETRONICO_SOLICITAR_AUTORIZACAO_PAGTO".
                /// </summary>
                public static string AGEND_ELETRONICO_SOLICITAR_AUTORIZACAO_PAGTO = nameof(AGEND_ELETRONICO_SOLICITAR_AUTORIZACAO_PAGTO).ToUpper();
            }

            /// <summary>
            /// The largest group. Its fields are static but not readonly, so an assignment anywhere
            /// in the process replaces the key that every later reader of that field sees.
            /// </summary>
            public static class Empresa
            {
                public static string PERMITIR_FORNECEDOR_INDETERMINADO_CODIGO_VAZIO = nameof(PERMITIR_FORNECEDOR_INDETERMINADO_CODIGO_VAZIO).ToUpper();
                public static string WEB_AUTORIZACAO_EMAIL_SERVIDOR_SMTP = nameof(WEB_AUTORIZACAO_EMAIL_SERVIDOR_SMTP).ToUpper();
                public static string WEB_AUTORIZACAO_EMAIL_PORTA = nameof(WEB_AUTORIZACAO_EMAIL_PORTA).ToUpper();
                public static string WEB_AUTORIZACAO_EMAIL_USUARIO = nameof(WEB_AUTORIZACAO_EMAIL_USUARIO).ToUpper();
                public static string WEB_AUTORIZACAO_EMAIL_SENHA = nameof(WEB_AUTORIZACAO_EMAIL_SENHA).ToUpper();
                public static string WEB_AUTORIZACAO_EMAIL_ASSUNTO = nameof(WEB_AUTORIZACAO_EMAIL_ASSUNTO).ToUpper();
                public static string WEB_AUTORIZACAO_EMAIL_EMAIL_ADMINISTRADOR = nameof(WEB_AUTORIZACAO_EMAIL_EMAIL_ADMINISTRADOR).ToUpper();
                /// <summary>
                /// nameof on a qualified name such as Empresa.AUTORIZACAOORDEMPAGAMENTO1 returns
                /// only the last segment. The value is therefore "AUTORIZACAOORDEMPAGAMENTO1", the
                /// same as the unqualified form used elsewhere in this class. The three numbered
                /// keys are separate strings that differ only in the final digit.
                /// </summary>
                public static string AUTORIZACAOORDEMPAGAMENTO1 = nameof(Empresa.AUTORIZACAOORDEMPAGAMENTO1).ToUpper();
                public static string AUTORIZACAOORDEMPAGAMENTO2 = nameof(Empresa.AUTORIZACAOORDEMPAGAMENTO2).ToUpper();
                public static string AUTORIZACAOORDEMPAGAMENTO3 = nameof(Empresa.AUTORIZACAOORDEMPAGAMENTO3).ToUpper();
                /// <summary>
                /// The qualifier has no effect on the value, as with the three keys above; the
                /// value is "RAZAOSOCIALFORNECEDOR".
                /// </summary>
                public static string RAZAOSOCIALFORNECEDOR = nameof(Empresa.RAZAOSOCIALFORNECEDOR).ToUpper();
                public static string GERARLANCTOGERENCIALCONTAPAGARPREVISTA = nameof(GERARLANCTOGERENCIALCONTAPAGARPREVISTA).ToUpper();
                public static string INCLUIR_FORNECEDOR_COMPRA = nameof(INCLUIR_FORNECEDOR_COMPRA).ToUpper();
                public static string USA_ACOMPANHAMENTO_PARA_BLOQUEAR_LIBERAR_FORNECEDOR = nameof(USA_ACOMPANHAMENTO_PARA_BLOQUEAR_LIBERAR_FORNECEDOR).ToUpper();
                public static string CONSIDERAR_DT_VALIDADE_DESCONTO_CP_PROXIMO_DIAUTIL = nameof(CONSIDERAR_DT_VALIDADE_DESCONTO_CP_PROXIMO_DIAUTIL).ToUpper();
                public static string CONSOLIDCP_VARIAS_FILIAIS = nameof(CONSOLIDCP_VARIAS_FILIAIS).ToUpper();
                public static string INCLUIR_FORMA_PAGAMENTO_COMPRA = nameof(INCLUIR_FORMA_PAGAMENTO_COMPRA).ToUpper();
                public static string COMPRA_PREENCHER_REFERENCIA_COM_EMISSAO = nameof(COMPRA_PREENCHER_REFERENCIA_COM_EMISSAO).ToUpper();
                public static string NAO_MOSTRAR_ARQUIVO_HIST_RET_AG_ELETRONICO = nameof(NAO_MOSTRAR_ARQUIVO_HIST_RET_AG_ELETRONICO).ToUpper();
                /// <summary>
                /// The digit in the identifier passes through both nameof and ToUpper unchanged, so
                /// the value is exactly "NF_DOCDEORIGEM_CP_6_DIGITOS".
                /// </summary>
                public static string NF_DOCDEORIGEM_CP_6_DIGITOS = nameof(NF_DOCDEORIGEM_CP_6_DIGITOS).ToUpper();
                public static string TRATAR_IMPOSTO_UNICO_PIS_COFINS_CSLL_RETIDO = nameof(TRATAR_IMPOSTO_UNICO_PIS_COFINS_CSLL_RETIDO).ToUpper();
                public static string FATO_GERADOR_PIS_COFINS_CSLL = nameof(FATO_GERADOR_PIS_COFINS_CSLL).ToUpper();
                public static string BLOQUEAR_CHEQUE_PAG_MESMO_NUMERO = nameof(BLOQUEAR_CHEQUE_PAG_MESMO_NUMERO).ToUpper();
                /// <summary>
                /// The identifier contains the letter Ã. nameof keeps it, and ToUpper leaves it as
                /// it is because it is already uppercase. The value therefore holds a non-ASCII
                /// character and is a different string from one spelled with a plain A.
                /// </summary>
                public static string GERAR_CONTAS_A_PAGAR_PARA_DESPESAS_NÃO_INCLUSAS = nameof(GERAR_CONTAS_A_PAGAR_PARA_DESPESAS_NÃO_INCLUSAS).ToUpper();
                public static string VALIDAR_NUM_CHEQUE_NO_TALONARIO = nameof(VALIDAR_NUM_CHEQUE_NO_TALONARIO).ToUpper();
                public static string INCLUIR_DATA_VENCIMENTO_COMPRA = nameof(INCLUIR_DATA_VENCIMENTO_COMPRA).ToUpper();
                public static string INCLUIR_DATA_EMISSAO_COMPRA = nameof(INCLUIR_DATA_EMISSAO_COMPRA).ToUpper();
                public static string ARQUIVO_AGENDAMENTO_CP = nameof(ARQUIVO_AGENDAMENTO_CP).ToUpper();
            }

            /// <summary>
            /// This Filial is a separate type from ContasReceber.Filial, so each must be reached
            /// through its module class. Identifiers are unique across the two, so no two members
            /// in them yield the same string.
            /// </summary>
            public static class Filial
            {
                /// <summary>
                /// Like the qualified members in Empresa, the Filial prefix is dropped by nameof,
                /// giving "UTILIZADADOADICIONALCONTAPAGAR".
                /// </summary>
                public static string UTILIZADADOADICIONALCONTAPAGAR = nameof(Filial.UTILIZADADOADICIONALCONTAPAGAR).ToUpper();
                public static string PIS_COFINS_RETIDO = nameof(Filial.PIS_COFINS_RETIDO).ToUpper();
                public static string LOCAL_PORTADOR_PARA_NOTA_FISCAL_DE_SERVICO_IMPORTADA_NDD = nameof(LOCAL_PORTADOR_PARA_NOTA_FISCAL_DE_SERVICO_IMPORTADA_NDD).ToUpper();
                public static string COMPRAS_DIRETORIO_DO_PDF_E_XML_DA_DANFE = nameof(COMPRAS_DIRETORIO_DO_PDF_E_XML_DA_DANFE).ToUpper();
                public static string VENCTO_ISS_RET_PELA_DATA_NF = nameof(VENCTO_ISS_RET_PELA_DATA_NF).ToUpper();
                public static string DIA_VENCTO_ISS = nameof(DIA_VENCTO_ISS).ToUpper();
                public static string DIA_VENCTO_INSS = nameof(DIA_VENCTO_INSS).ToUpper();
                public static string PORTADOR_CONTAAPAGAR_PREVISTA = nameof(PORTADOR_CONTAAPAGAR_PREVISTA).ToUpper();
            }

            /// <summary>
            /// Mixes qualified nameof (Fornecedor.X) with unqualified nameof. Both forms yield the
            /// bare identifier, so the style chosen for a member does not change its key.
            /// </summary>
            public static class Fornecedor
            {
                public static string UTILIZA_INTEGRACAO_ANTECIPA = nameof(Fornecedor.UTILIZA_INTEGRACAO_ANTECIPA).ToUpper();
                public static string DES_PRESTACAO_DE_SERVICO = nameof(Fornecedor.DES_PRESTACAO_DE_SERVICO).ToUpper();
                public static string DES_SP_TIPO_DE_DOCUMENTO = nameof(Fornecedor.DES_SP_TIPO_DE_DOCUMENTO).ToUpper();
                public static string DES_BH_MODELO_DA_NOTA = nameof(Fornecedor.DES_BH_MODELO_DA_NOTA).ToUpper();
                public static string DES_BH_NATUREZA_DA_OPERACAO = nameof(Fornecedor.DES_BH_NATUREZA_DA_OPERACAO).ToUpper();
                public static string ISSRETIDO_FORNECEDOR = nameof(Fornecedor.ISSRETIDO_FORNECEDOR).ToUpper();
                public static string DES_SP_CODIGO_DE_RECOLHIMENTO = nameof(Fornecedor.DES_SP_CODIGO_DE_RECOLHIMENTO).ToUpper();
                public static string INSS_DESONERACAO_FORNECEDOR = nameof(Fornecedor.INSS_DESONERACAO_FORNECEDOR).ToUpper();
                /// <summary>
                /// Written without the Fornecedor qualifier that most neighbours use; the value is
                /// still just the identifier.
                /// </summary>
                public static string ISS_UTILIZA_ALIQUOTA_RETENCAO_MUNICIPIO_SERVICO_PRESTADO = nameof(ISS_UTILIZA_ALIQUOTA_RETENCAO_MUNICIPIO_SERVICO_PRESTADO).ToUpper();
                public static string OBRIGATORIO_FORNECEDOR_USAR_CONTRATO_PARA_COMPRA = nameof(OBRIGATORIO_FORNECEDOR_USAR_CONTRATO_PARA_COMPRA).ToUpper();
                public static string TPO_USADO_NA_IMPORTACAO_DE_NOTAS_FISCAIS_DE_SERVICO_NDD = nameof(Fornecedor.TPO_USADO_NA_IMPORTACAO_DE_NOTAS_FISCAIS_DE_SERVICO_NDD).ToUpper();
                public static string FORMA_DE_PAGAMENTO_USADO_NA_IMPORTACAO_DE_NOTAS_FISCAIS_DE_SERVICO_NDD = nameof(Fornecedor.FORMA_DE_PAGAMENTO_USADO_NA_IMPORTACAO_DE_NOTAS_FISCAIS_DE_SERVICO_NDD).ToUpper();
                public static string CSLL_RETIDO_FORNECEDOR = nameof(Fornecedor.CSLL_RETIDO_FORNECEDOR).ToUpper();
                public static string COFINS_RETIDO_FORNECEDOR = nameof(Fornecedor.COFINS_RETIDO_FORNECEDOR).ToUpper();
                public static string PIS_RETIDO_FORNECEDOR = nameof(Fornecedor.PIS_RETIDO_FORNECEDOR).ToUpper();
                public static string INSSRETIDO_FORNECEDOR = nameof(Fornecedor.INSSRETIDO_FORNECEDOR).ToUpper();
                public static string IRRETIDO_FORNECEDOR = nameof(Fornecedor.IRRETIDO_FORNECEDOR).ToUpper();
            }

            /// <summary>
            /// Holds four keys, built in the same nameof-plus-ToUpper way as the other groups.
            /// </summary>
            public static class Geral
            {
                public static string PERMITIR_CONTA_PAGAR_MESMO_NUMERO_SERIE = nameof(PERMITIR_CONTA_PAGAR_MESMO_NUMERO_SERIE).ToUpper();
                public static string ISSRETIDO_VALORMINIMO = nameof(ISSRETIDO_VALORMINIMO).ToUpper();
                public static string FATO_GERADOR_IR_FORNECEDOR_PJ = nameof(FATO_GERADOR_IR_FORNECEDOR_PJ).ToUpper();
                public static string EXIGIR_AUTORIZACAO_DE_PAGAMENTO_POR_CENTRO_DE_CUSTO = nameof(EXIGIR_AUTORIZACAO_DE_PAGAMENTO_POR_CENTRO_DE_CUSTO).ToUpper();
            }

            /// <summary>
            /// Distinct from SistemaVendas.PessoaBancaria below. That class holds constants instead
            /// of static fields, and its values are not passed through ToUpper.
            /// </summary>
            public static class PessoaBancaria
            {
                public static string AGENDAMENTO_CONVENIO_CONTA_POR_EMPRESA = nameof(AGENDAMENTO_CONVENIO_CONTA_POR_EMPRESA).ToUpper();
                public static string UTILIZA_OPCAO_DE_GERAR_ARQUIVO_DE_AGENDAMENTO_UMA_UNICA_VEZ = nameof(UTILIZA_OPCAO_DE_GERAR_ARQUIVO_DE_AGENDAMENTO_UMA_UNICA_VEZ).ToUpper();
            }

            /// <summary>
            /// All members but one derive their value from nameof; the exception is the literal
            /// below.
            /// </summary>
            public static class Usuario
            {
                public static string GERAR_CREDITO_ADIANT_FORN_AO_MUDAR_PREV_CONFIRMADO = nameof(GERAR_CREDITO_ADIANT_FORN_AO_MUDAR_PREV_CONFIRMADO).ToUpper();
                public static string ABRIR_TELA_EMISSAO_CHEQUE_APOS_BAIXA_CP = nameof(ABRIR_TELA_EMISSAO_CHEQUE_APOS_BAIXA_CP).ToUpper();
                public static string GERAR_CREDITO_ADIANT_FORN_NA_CONSOLIDACAO = nameof(GERAR_CREDITO_ADIANT_FORN_NA_CONSOLIDACAO).ToUpper();
                public static string LIMITE_DIAS_LANC_NFE_PRIMEIRO_VENC = nameof(LIMITE_DIAS_LANC_NFE_PRIMEIRO_VENC).ToUpper();
                public static string CAD_CP_USUARIO_SO_PODE_ALGUMAS_ALTERACOES = nameof(CAD_CP_USUARIO_SO_PODE_ALGUMAS_ALTERACOES).ToUpper();
                public static string VALOR_MAXIMO_PERMITIDO_PARA_AUTORIZAR_CONTA_A_PAGAR = nameof(VALOR_MAXIMO_PERMITIDO_PARA_AUTORIZAR_CONTA_A_PAGAR).ToUpper();
                public static string DIRETORIO_ARQUIVO_DDA_CP = nameof(DIRETORIO_ARQUIVO_DDA_CP).ToUpper();
                public static string USUARIO_PERMITE_AUTORIZAR_COMPRA_ACIMA_VALOR_CONTRATO = nameof(USUARIO_PERMITE_AUTORIZAR_COMPRA_ACIMA_VALOR_CONTRATO).ToUpper();
                /// <summary>
                /// A C# identifier cannot contain '/', so nameof cannot produce this key and a
                /// literal is used instead. The value ends in NOTA_CREDITO/DEBITO, while the field
                /// name ends in NOTA_CREDITO_DEBITO. Because of that, renaming the field leaves the
                /// value untouched, and the literal must be edited separately to change the key.
                /// ToUpper is not applied, so the literal's own casing is the value.
                /// </summary>
                public static string AUTORIZA_ESTONO_DE_BAIXA_DE_CONTA_A_PAGAR_DE_TRANSFERENCIA_NOTA_CREDITO_DEBITO = "AUTORIZA_ESTONO_DE_BAIXA_DE_CONTA_A_PAGAR_DE_TRANSFERENCIA_NOTA_CREDITO/DEBITO";
                /// <summary>
                /// The three COMANDO_PARA_IMPRIMIR_ANEXO keys differ only in their last segment
                /// (PDF, DOC, JPEG). Each is its own string, and nothing here relates them.
                /// </summary>
                public static string COMANDO_PARA_IMPRIMIR_ANEXO_PDF = nameof(COMANDO_PARA_IMPRIMIR_ANEXO_PDF).ToUpper();
                public static string COMANDO_PARA_IMPRIMIR_ANEXO_DOC = nameof(COMANDO_PARA_IMPRIMIR_ANEXO_DOC).ToUpper();
                public static string COMANDO_PARA_IMPRIMIR_ANEXO_JPEG = nameof(COMANDO_PARA_IMPRIMIR_ANEXO_JPEG).ToUpper();
                public static string PAPEL_NA_APROVACAO_DO_DOCUMENTO_DE_ORIGEM_A_PAGAR = nameof(PAPEL_NA_APROVACAO_DO_DOCUMENTO_DE_ORIGEM_A_PAGAR).ToUpper();
                public static string VALOR_MINIMO_PERMITIDO_PARA_AUTORIZAR_CONTA_A_PAGAR = nameof(VALOR_MINIMO_PERMITIDO_PARA_AUTORIZAR_CONTA_A_PAGAR).ToUpper();
                public static string DIRETORIO_ARMAZENA_XML_PARA_IMPORTAR_NOTAS_FISCAIS_DE_SERVICO_NDD = nameof(DIRETORIO_ARMAZENA_XML_PARA_IMPORTAR_NOTAS_FISCAIS_DE_SERVICO_NDD).ToUpper();
                public static string DIRETORIO_ARMAZENA_XML_JA_IMPORTADO_NOTAS_FISCAIS_DE_SERVICO_NDD = nameof(DIRETORIO_ARMAZENA_XML_JA_IMPORTADO_NOTAS_FISCAIS_DE_SERVICO_NDD).ToUpper();
                public static string DIRETORIO_ARQUIVO_AGENDAMENTO_CP = nameof(DIRETORIO_ARQUIVO_AGENDAMENTO_CP).ToUpper();
            }

            #endregion
        }

        #endregion

        #region Modulo ContasReceber

        /// <summary>
        /// Holds two groups, Filial and Empresa, built the same way as the ContasPagar groups.
        /// These are static fields initialized on first access, not constants.
        /// </summary>
        public static class ContasReceber
        {
            #region Parametros

            /// <summary>
            /// Separate from ContasPagar.Filial. Its members use unqualified nameof, which gives
            /// the same bare identifier the qualified form would.
            /// </summary>
            public static class Filial
            {
                /// <summary>
                /// The SABADO key and the DOMINGO key on the next line are independent strings.
                /// Nothing in this class ties one to the other.
                /// </summary>
                public static string CONSIDERAR_SABADO_DIA_UTIL_CALCULAR_ENCARGODESCONTO_CR = nameof(CONSIDERAR_SABADO_DIA_UTIL_CALCULAR_ENCARGODESCONTO_CR).ToUpper();
                public static string CONSIDERAR_DOMINGO_DIA_UTIL_CALCULAR_ENCARGODESCONTO_CR = nameof(CONSIDERAR_DOMINGO_DIA_UTIL_CALCULAR_ENCARGODESCONTO_CR).ToUpper();
                public static string CONSOLIDACAO_CR_TIPO_DOCUMENTO_RECEBIMENTO_CHECKOUT = nameof(CONSOLIDACAO_CR_TIPO_DOCUMENTO_RECEBIMENTO_CHECKOUT).ToUpper();
                public static string CONSOLIDACAO_CR_TPO_RECEBIMENTO_CHECKOUT = nameof(CONSOLIDACAO_CR_TPO_RECEBIMENTO_CHECKOUT).ToUpper();
                /// <summary>
                /// Four numbered keys, MOD1 to MOD4. Each value is its own identifier, and no
                /// ordering or relation between them is encoded here.
                /// </summary>
                public static string ATRASO_MIN_CARTA_COBR_MOD1 = nameof(ATRASO_MIN_CARTA_COBR_MOD1).ToUpper();
                public static string ATRASO_MIN_CARTA_COBR_MOD2 = nameof(ATRASO_MIN_CARTA_COBR_MOD2).ToUpper();
                public static string ATRASO_MIN_CARTA_COBR_MOD3 = nameof(ATRASO_MIN_CARTA_COBR_MOD3).ToUpper();
                public static string ATRASO_MIN_CARTA_COBR_MOD4 = nameof(ATRASO_MIN_CARTA_COBR_MOD4).ToUpper();
                public static string BAIXA_AUTOMATICA_LOCAL_PORTADOR = nameof(BAIXA_AUTOMATICA_LOCAL_PORTADOR).ToUpper();
                public static string BAIXA_AUTOMATICA_TIPO_DOCUMENTO = nameof(BAIXA_AUTOMATICA_TIPO_DOCUMENTO).ToUpper();
                public static string BAIXA_AUTOMATICA_TPO_FATO_FINANCEIRO = nameof(BAIXA_AUTOMATICA_TPO_FATO_FINANCEIRO).ToUpper();
                public static string COBREBEMX_MARGEM_ESQUERDA_BOLETO = nameof(COBREBEMX_MARGEM_ESQUERDA_BOLETO).ToUpper();
                public static string COBREBEMX_MARGEM_SUPERIOR_BOLETO = nameof(COBREBEMX_MARGEM_SUPERIOR_BOLETO).ToUpper();
                public static string COBREBEMX_NUMERO_VIAS_BOLETO = nameof(COBREBEMX_NUMERO_VIAS_BOLETO).ToUpper();
                public static string CONSOLIDCR_NUMEROAUTOMATICO = nameof(CONSOLIDCR_NUMEROAUTOMATICO).ToUpper();
                public static string INTERVALODIASDESCONTOS_CONSOLIDACAOCR = nameof(INTERVALODIASDESCONTOS_CONSOLIDACAOCR).ToUpper();
                public static string NUMDIVISOESDESCONTOFINANC_CONSOLIDACAOCR = nameof(NUMDIVISOESDESCONTOFINANC_CONSOLIDACAOCR).ToUpper();
                /// <summary>
                /// Identifiers written without underscores give values without underscores. A
                /// lookup spelled PORTADOR_PADRAO_CONSOLIDACAO_CR would be a different string from
                /// this key.
                /// </summary>
                public static string PORTADORPADRAOCONSOLIDACAOCR = nameof(PORTADORPADRAOCONSOLIDACAOCR).ToUpper();
                public static string TIPODESCONTOFINANC_CONSOLIDACAOCR = nameof(TIPODESCONTOFINANC_CONSOLIDACAOCR).ToUpper();
                public static string TIPODOCUMENTOFILTROCONSOLIDACAOCR = nameof(TIPODOCUMENTOFILTROCONSOLIDACAOCR).ToUpper();
                public static string TIPODOCUMENTOPADRAOCONSOLIDACAOCR = nameof(TIPODOCUMENTOPADRAOCONSOLIDACAOCR).ToUpper();
                public static string TPO_PARA_COBRANCA_ESCRITURAL_GERAR_FATO_FINANCEIRO_PARA_TARIFAS = nameof(TPO_PARA_COBRANCA_ESCRITURAL_GERAR_FATO_FINANCEIRO_PARA_TARIFAS).ToUpper();
                public static string TPOPADRAONOVOSDOCUMENTOS_CONSOLIDACAOCR = nameof(TPOPADRAONOVOSDOCUMENTOS_CONSOLIDACAOCR).ToUpper();
                public static string UTILIZADADOADICIONALCONTARECEBER = nameof(UTILIZADADOADICIONALCONTARECEBER).ToUpper();
            }

            /// <summary>
            /// All members derive their value from nameof except the first, which is a literal.
            /// </summary>
            public static class Empresa
            {
                /// <summary>
                /// A literal is used here, not nameof, so the value is not the field's identifier.
                /// The value begins with BOLOQUEAR, while the field name begins with BLOQUEAR. The
                /// value, not the field name, is the key text, and renaming the field will not
                /// change it.
                /// </summary>
                public static string BLOQUEAR_CONSOLIDACAO_CR_FONTE_RECEITA_DIFERENTE = "BOLOQUEAR_CONSOLIDACAO_CR_FONTE_RECEITA_DIFERENTE";
                public static string CAD_BORDERO_CR_PERMITIR_TRANSF_DOC_DE_OUTRO_BORDERO = nameof(CAD_BORDERO_CR_PERMITIR_TRANSF_DOC_DE_OUTRO_BORDERO).ToUpper();
                public static string CALC_JUROS_ULT_BAIXA_PARCIAL = nameof(CALC_JUROS_ULT_BAIXA_PARCIAL).ToUpper();
                public static string COBRANCA_ESCRITURAL_BANCO_BRASIL_GERAR_DETALHE_OPCIONAL = nameof(COBRANCA_ESCRITURAL_BANCO_BRASIL_GERAR_DETALHE_OPCIONAL).ToUpper();
                public static string COBRANCA_ESCRITURAL_USAR_ENDERECO_REVENDA = nameof(COBRANCA_ESCRITURAL_USAR_ENDERECO_REVENDA).ToUpper();
                public static string CONSIDERAR_PREVISTO_CHEQUES_CR_DADOS_INCOMPLETOS = nameof(CONSIDERAR_PREVISTO_CHEQUES_CR_DADOS_INCOMPLETOS).ToUpper();
                public static string CONSOLIDACAO_AGRUPADA_TPO_PADRAO_PARA_FILTRO = nameof(CONSOLIDACAO_AGRUPADA_TPO_PADRAO_PARA_FILTRO).ToUpper();
                public static string CONSOLIDACAO_CR_AGRUP_TIPO_DOC_SE_TPO_CONTABILIZA = nameof(CONSOLIDACAO_CR_AGRUP_TIPO_DOC_SE_TPO_CONTABILIZA).ToUpper();
                public static string CONSOLIDACAO_CR_AGRUP_TIPO_DOC_SE_TPO_NAO_CONTABILIZA = nameof(CONSOLIDACAO_CR_AGRUP_TIPO_DOC_SE_TPO_NAO_CONTABILIZA).ToUpper();
                public static string CONSOLIDACAO_CR_PREENCHER_EMISSAO_IGUAL_DATA_BASE = nameof(CONSOLIDACAO_CR_PREENCHER_EMISSAO_IGUAL_DATA_BASE).ToUpper();
                public static string CONSOLIDACAOCR_LIBERAR_SE_PEDIDOS_INCOMPATIVEIS = nameof(CONSOLIDACAOCR_LIBERAR_SE_PEDIDOS_INCOMPATIVEIS).ToUpper();
                public static string CONSOLIDAR_SOMENTE_CR_MESMO_REPRESENTANTE = nameof(CONSOLIDAR_SOMENTE_CR_MESMO_REPRESENTANTE).ToUpper();
                public static string CONSOLIDCR_VARIAS_FILIAIS = nameof(CONSOLIDCR_VARIAS_FILIAIS).ToUpper();
                public static string CUSTODIA_INFORMAR_CMC7_PERMITIR_QUALQUER_NUM_CHEQUE = nameof(CUSTODIA_INFORMAR_CMC7_PERMITIR_QUALQUER_NUM_CHEQUE).ToUpper();
                public static string DESCONTO_COBRANCA_ESCRITURAL = nameof(DESCONTO_COBRANCA_ESCRITURAL).ToUpper();
                public static string DESCONTO_TARIFA_COBRANCA_ESCRITURAL = nameof(DESCONTO_TARIFA_COBRANCA_ESCRITURAL).ToUpper();
                public static string DIAS_APOS_CARTA_COBRANCA_PARA_REGISTRO_SPC = nameof(DIAS_APOS_CARTA_COBRANCA_PARA_REGISTRO_SPC).ToUpper();
                public static string DIRETORIO_COBRANCA_ESCRITURAL = nameof(DIRETORIO_COBRANCA_ESCRITURAL).ToUpper();
                public static string ENCARGO_COBRANCA_ESCRITURAL = nameof(ENCARGO_COBRANCA_ESCRITURAL).ToUpper();
                public static string IMPRIMIR_COMPROV_RECEBTO_BAIXA_CR = nameof(IMPRIMIR_COMPROV_RECEBTO_BAIXA_CR).ToUpper();
                public static string IMPRIMIR_COMPROV_RECEBTO_CONSOLIDACAO_CR = nameof(IMPRIMIR_COMPROV_RECEBTO_CONSOLIDACAO_CR).ToUpper();
                public static string IMPRIMIR_COMPROV_RENEGOCIACAO_CONSOLIDACAO_CR = nameof(IMPRIMIR_COMPROV_RENEGOCIACAO_CONSOLIDACAO_CR).ToUpper();
                public static string MODELO_CARTA_COBRANCA_AVISO_SPC = nameof(MODELO_CARTA_COBRANCA_AVISO_SPC).ToUpper();
                public static string PERC_JUROS_CALCULO_CONSOLIDACAOCR = nameof(PERC_JUROS_CALCULO_CONSOLIDACAOCR).ToUpper();
                public static string PERMITIR_CONSOLIDAR_DOCTOS_CLIENTES_DIFERENTES = nameof(PERMITIR_CONSOLIDAR_DOCTOS_CLIENTES_DIFERENTES).ToUpper();
                public static string PERMITIR_INSERIR_CR_COM_NOSSO_NUMERO_EM_BORDERO_DE_OUTRA_CONTA_COBRANCA = nameof(PERMITIR_INSERIR_CR_COM_NOSSO_NUMERO_EM_BORDERO_DE_OUTRA_CONTA_COBRANCA).ToUpper();
                public static string PERMITIR_TRABALHAR_COM_COBRANCA_DE_TARIFAS_NA_COBRANCA_ESCRITURAL = nameof(PERMITIR_TRABALHAR_COM_COBRANCA_DE_TARIFAS_NA_COBRANCA_ESCRITURAL).ToUpper();
                public static string RETORNO_COBRANCA_ESCRITURAL_CONSIDERAR_D_DATA_TARIFAS = nameof(RETORNO_COBRANCA_ESCRITURAL_CONSIDERAR_D_DATA_TARIFAS).ToUpper();
                /// <summary>
                /// Unqualified nameof, like the rest of this class; the value is
                /// "TIPO_DOC_CHEQ_DEV".
                /// </summary>
                public static string TIPO_DOC_CHEQ_DEV = nameof(TIPO_DOC_CHEQ_DEV).ToUpper();
                /// <summary>
                /// The TIPOENCARGO_..._CUSTODIA keys and the TPO_..._CUSTODIA keys further down are
                /// separate strings. Matching suffixes such as JUROS or IOF do not link them in any
                /// way here.
                /// </summary>
                public static string TIPOENCARGO_DESCONTOS_CUSTODIA = nameof(TIPOENCARGO_DESCONTOS_CUSTODIA).ToUpper();
                public static string TIPOENCARGO_IOF_CUSTODIA = nameof(TIPOENCARGO_IOF_CUSTODIA).ToUpper();
                public static string TIPOENCARGO_JUROS_CUSTODIA = nameof(TIPOENCARGO_JUROS_CUSTODIA).ToUpper();
                public static string TIPOENCARGO_MULTA_CUSTODIA = nameof(TIPOENCARGO_MULTA_CUSTODIA).ToUpper();
                public static string TIPOENCARGO_OUTROSENCARGOS_CUSTODIA = nameof(TIPOENCARGO_OUTROSENCARGOS_CUSTODIA).ToUpper();
                public static string TPO_ANTECIPACAO_CUSTODIA = nameof(TPO_ANTECIPACAO_CUSTODIA).ToUpper();
                public static string TPO_CHEQUE_DEV = nameof(TPO_CHEQUE_DEV).ToUpper();
                public static string TPO_DESCONTO_EMBUTIDO_CONSOLIDACAO_CR = nameof(TPO_DESCONTO_EMBUTIDO_CONSOLIDACAO_CR).ToUpper();
                public static string TPO_IOF_CUSTODIA = nameof(TPO_IOF_CUSTODIA).ToUpper();
                public static string TPO_JUROS_CUSTODIA = nameof(TPO_JUROS_CUSTODIA).ToUpper();
                public static string TPO_JUROS_ESPECIAIS_CONSOLIDACAO_CR = nameof(TPO_JUROS_ESPECIAIS_CONSOLIDACAO_CR).ToUpper();
                public static string TPO_OUTRO_ENCARGO_CUSTODIA = nameof(TPO_OUTRO_ENCARGO_CUSTODIA).ToUpper();
                public static string UTILIZA_DESCONTO_EMBUTIDO_CONSOLIDACAO_CR = nameof(UTILIZA_DESCONTO_EMBUTIDO_CONSOLIDACAO_CR).ToUpper();
                public static string UTILIZA_NEGOCIACAO_JUROS_CONSOLIDACAO_CR = nameof(UTILIZA_NEGOCIACAO_JUROS_CONSOLIDACAO_CR).ToUpper();
                public static string VALOR_MAXIMO_REAJUSTE_JUROS_NEGOCIADO_CONSOLIDACAO_CR = nameof(VALOR_MAXIMO_REAJUSTE_JUROS_NEGOCIADO_CONSOLIDACAO_CR).ToUpper();
            }

            #endregion
        }

        #endregion

        #region Modulo SistemaVendas

        public static partial class SistemaVendas
        {
            #region Parametros Pessoa Bancaria

            /// <summary>
            /// Members here are const rather than static fields. A nameof expression is a
            /// compile-time constant and can initialize a const, but a call such as ToUpper cannot
            /// appear in a const initializer. Each value is therefore the identifier exactly as
            /// written.
            /// </summary>
            public static class PessoaBancaria
            {
                /// <summary>
                /// Because this is a const, the compiler copies its value into every assembly that
                /// references it. After a rename, those assemblies must be recompiled to see the
                /// new text. As a constant, unlike the static fields above, it can also be used in
                /// attribute arguments and switch case labels.
                /// </summary>
                public const string URL_INTEGRACAO_PIX_PRAZO = nameof(URL_INTEGRACAO_PIX_PRAZO);
                /// <summary>
                /// The value is only the text "CLIENT_SECRET_INTEGRACAO_PIX_PRAZO", the key's own
                /// name. No credential is held here.
                /// </summary>
                public const string CLIENT_SECRET_INTEGRACAO_PIX_PRAZO = nameof(CLIENT_SECRET_INTEGRACAO_PIX_PRAZO);
                /// <summary>
                /// The value is the identifier as written, "CLIENTE_ID_INTEGRACAO_PIX_PRAZO", with
                /// no case change applied.
                /// </summary>
                public const string CLIENTE_ID_INTEGRACAO_PIX_PRAZO = nameof(CLIENTE_ID_INTEGRACAO_PIX_PRAZO);
            }

            #endregion
        }

        #endregion
    }
}
