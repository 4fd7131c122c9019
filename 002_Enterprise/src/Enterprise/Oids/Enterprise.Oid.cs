/*
 * Gives fixed integer identifiers names, grouped in nested static classes, so callers write a path
 * such as Oid.Categoria.Parametro.TipoParametro.EMPRESA instead of a raw number. The file holds
 * only data and no methods. Some groups use const, which is compiled into each referencing
 * assembly and can serve as a switch case label. Other groups use static int fields, which are
 * read when used and cannot be case labels. Several numbers appear under more than one name, and
 * several names under more than one value, so the full qualified path decides which value is
 * meant.
 */
namespace Enterprise.Oids
{
    public class Oid
    {
        /// <summary>
        /// RENRETRA and GERAL are both const 1. A switch cannot list both as case labels, because
        /// duplicate case values do not compile.
        /// </summary>
        public const int RENRETRA = 1;
        public const int INDETERMINADO = 7;
        public const int GERAL = 1;
        /// <summary>
        /// The value 9 also appears as Categoria.DIVERSOS, which is a static field rather than a
        /// const.
        /// </summary>
        public const int DIVERSOS = 9;
        public const int Usuario_SUPORTEMU = 10;

        /// <summary>
        /// Static fields, so this group is compared with == rather than used in switch cases. The
        /// values run 38618 to 38621, then 38680 to 38682, then 39849. A range test over them would
        /// therefore take in numbers that are not members.
        /// </summary>
        public static class StatusIntegracao
        {
            public static int PENDENTE_ENVIO = 38618;
            public static int ENVIADO = 38619;
            public static int PROCESSADO_COM_SUCESSO = 38620;
            public static int PROCESSADO_COM_ERRO = 38621;
            /// <summary>
            /// EXCLUIDO and EXCLUIDO_COM_SUCESSO are far apart numerically, so neither can be
            /// derived from the other.
            /// </summary>
            public static int EXCLUIDO = 38680;
            public static int EXCLUIDO_COM_SUCESSO = 39849;
            public static int CANCELADO = 38681;
            public static int RESOLVIDO = 38682;
        }

        /// <summary>
        /// Members are not in numeric order: the last one, set apart by a blank line, is lower than
        /// the three above it.
        /// </summary>
        public static class PlataformaECommerce
        {
            public static int TRAY_CORP = 39215;
            public static int TRAY_VAREJO = 39338;
            public static int IDERIS = 39598;

            public static int VTEX = 38729;
        }

        /// <summary>
        /// The three TITULO_PREVISTO members are consecutive, 14282 to 14284. This group is
        /// unrelated to Categoria.TipoIntegracao, whose values differ.
        /// </summary>
        public static class TpoIntegracao
        {
            public static int TITULO_PREVISTO_1 = 14282;
            public static int TITULO_PREVISTO_2 = 14283;
            public static int TITULO_PREVISTO_3 = 14284;
            public static int HISTORICO_TESOURARIA = 11480;
            public static int INTEGRA_CONTABILIDADE_GERAL = 8987;
            public static int TPO_NATUREZA_DA_OPERACAO = 19275;
        }

        /// <summary>
        /// Consecutive values from 39735 to 39739. Categoria.STATUS_INTEGRACAO_CATALOGO_MU is
        /// 39734, one below the first member.
        /// </summary>
        public static class StatusIntegracaoCatalogoMu
        {
            public static int CATALOGOMU_AGUARDANDO_CONSULTA_CATALOGO = 39735;
            public static int CATALOGOMU_AGUARDANDO_CADASTRAMENTO_CATALOGO = 39736;
            public static int CATALOGOMU_AGUARDANDO_ACEITE_PRODUTO = 39737;
            public static int CATALOGOMU_ACEITE_PRODUTO_CONFIRMADO = 39738;
            public static int CATALOGOMU_CADASTRADO_ECOMMERCE_CLIENTE = 39739;
        }

        /// <summary>
        /// Tipos (categorias superiores) de tipos de documento.
        /// </summary>
        public static class Tipo
        {
            /// <summary>
            /// The four values in this group are the same numbers as Categoria.TipoDocumento's
            /// CHEQUE, AUTORIZACAO_DEBITO_CREDITO, DINHEIRO and DEVOLUCAO. They are static fields
            /// here and const there, and only the number decides equality.
            /// </summary>
            public static int CHEQUE_AVISTA_TABELA_COMUM = 11054;
            public static int CHEQUE_AVISTA_TABELA_ESPECIFICA_PORTADOR = 11055;
            public static int CHEQUE_AVISTA_TABELA_ESPECIFICA_SETOR = 11056;
            /// <summary>
            /// 16550 is also TipoDocumento.DEVOLUCAO and PagamentoRecebimento.DEVOLUCAO.
            /// </summary>
            public static int RECIBO = 16550;
        }

        /// <summary>
        /// Largest group, made of static fields in no numeric order. Its nested classes are reached
        /// through it, and from AtoFinanceiro down to Unidade they switch to const.
        /// </summary>
        public static class Categoria
        {
            /// <summary>
            /// Same number as Oid.GERAL and Oid.RENRETRA, and as
            /// CalcularPreco.Calculo.PRECONFCOMPRA.
            /// </summary>
            public static int GERAL = 1;
            public static int CATEGORIARAIZ = 2;
            public static int CATEGORIA = 18;
            /// <summary>
            /// Not the same as Classificacao.ENDERECO (1070), and unrelated to the nested Endereco
            /// classes under Classificacao and DadoAdicional.
            /// </summary>
            public static int ENDERECO = 26;
            public static int USUARIO = 65;
            public static int FORMA_PAGAMENTO = 87;
            public static int PESSOA_BANCARIA = 138;
            public static int CAIXA_BANCARIA = 139;
            public static int PREVISAO_FLUXO = 219;
            /// <summary>
            /// 2128 is also Classificacao.REPRESENTANTE.
            /// </summary>
            public static int PROFISSIONAL_INDICADOR = 2128;
            public static int POSSIVEL_NEGOCIO = 16075;
            public static int FOLLOW_UP = 16235;
            public static int TRABALHADOR_TECNICO = 39860;
            public static int CARGO_TECNICO = 39944;
            public static int LOJA_COMPRA = 39861;
            public static int BAIRRO = 29478;
            public static int DISPONIBILIDADE_DE_COMPRA = 21066;
            public static int NAO_DISPONIVEL_PARA_VENDA = 21085;
            public static int SISTEMA_TINTOMETRICO = 31779;
            public static int TONALIDADE = 27612;
            public static int BITOLA = 27611;
            /// <summary>
            /// TIPO_INTEGRACAO, OPERACAO_INTEGRACAO and SITUACAO_INTEGRACAO are consecutive. The
            /// field TIPO_INTEGRACAO and the nested class TipoIntegracao differ only in casing and
            /// hold different values.
            /// </summary>
            public static int TIPO_INTEGRACAO = 38601;
            public static int OPERACAO_INTEGRACAO = 38602;
            public static int SITUACAO_INTEGRACAO = 38603;
            /// <summary>
            /// One below the first member of StatusIntegracaoCatalogoMu.
            /// </summary>
            public static int STATUS_INTEGRACAO_CATALOGO_MU = 39734;
            public static int ITEM_EXTERNO = 33;
            /// <summary>
            /// This field is distinct from the nested class TipoDocumento further down and from
            /// DadoAdicional.TipoDocumento.
            /// </summary>
            public static int TIPO_DOCUMENTO = 140;
            /// <summary>
            /// 17763 is also Classificacao.ADMINISTRADORA_CARTOES.
            /// </summary>
            public static int ADMINISTRADORA_CARTOES = 17763;
            /// <summary>
            /// 10307 is also the const TipoDocumento.COMPROMISSO.
            /// </summary>
            public static int A_PAGAR_POR_OBRIGACAO = 10307;
            public static int FATO_FINANCEIRO = 148;
            public static int ATO_FINANCEIRO = 149;
            public static int LOCAL_PORTADOR = 17900;
            public static int ENCARGO = 2330;
            public static int DESCONTO = 2337;
            public static int TARIFA = 37619;
            public static int CUSTAS_CARTORIO = 37038;
            public static int DIVERSOS = 9;
            /// <summary>
            /// 38653 lies between CONFERENCIA_PEDIDO_SAIDA and CONFERENCIA_SEPARACAO_PEDIDO_VENDA
            /// in TipoOperacaoIntegracao, but it is a separate member.
            /// </summary>
            public static int OPERACOES_DE_INTEGRACAO_CONFERENCIA_DE_NOTA_DE_SAIDA = 38653;
            public static int WMS_CODIGO_DE_INTEGRACAO = 38588;
            public static int CONTA_A_RECEBER = 153;
            public static int REGIONAL_VENDAS = 26985;
            public static int REGIONAL_COMPRAS = 26520;
            /// <summary>
            /// 28544 here against 28546 for DadoAdicional.SEGMENTO. The two names match and the
            /// numbers differ by two.
            /// </summary>
            public static int SEGMENTO = 28544;
            /// <summary>
            /// 1006, while the nested Periodicidade class holds 1027 to 1029.
            /// </summary>
            public static int PERIODICIDADE = 1006;
            /// <summary>
            /// These three members are consecutive, 41545 to 41547. Comunicacao.WHATSAPP is the
            /// separate value 39619.
            /// </summary>
            public static int TIPO_ENVIO_MENSAGEM_WHATSAPP = 41545;
            public static int TIPO_ENVIO_MENSAGEM_WHATSAPP_BOT = 41546;
            public static int TIPO_ENVIO_MENSAGEM_WHATSAPP_API = 41547;

            public static class TipoIntegracao
            {
                public static int WMS = 38604;
                public static int WMS_DELAGE = 40037;
            }

            /// <summary>
            /// Values step by two, 38650, 38652 and 38654.
            /// </summary>
            public static class TipoOperacaoIntegracao
            {
                public static int CONFERENCIA_ENTRADA = 38650;
                public static int CONFERENCIA_PEDIDO_SAIDA = 38652;
                public static int CONFERENCIA_SEPARACAO_PEDIDO_VENDA = 38654;
            }

            /// <summary>
            /// Two direct fields plus the nested TipoParametro, all static.
            /// </summary>
            public static class Parametro
            {
                public static int MOEDA_1 = 2384;
                public static int PESQUISA_PRECO_POR_FILIAL = 33822;

                public static class TipoParametro
                {
                    public static int EMPRESA = 2376;
                    public static int PESSOA_BANCARIA = 27629;
                    public static int BANCODADOS = 14932;
                    public static int FORMA_PAGAMENTO = 16258;
                    public static int USUARIO = 2071;
                    public static int CLIENTE = 10172;
                    public static int FORNECEDOR = 10450;
                    public static int GERAIS = 2023;
                    public static int CAIXA_CONTA = 27024;
                    public static int FINANCEIRA = 22670;
                    public static int REPRESENTANTE = 20303;
                    public static int FILIAL = 11767;
                }
            }

            /// <summary>
            /// Static fields here. CalcularPreco.TipoPesquisa has the same name but holds const
            /// members with different numbers; for example, ALIQUOTA_IPI is 23144 while VALORIPI
            /// there is 23147.
            /// </summary>
            public static class TipoPesquisa
            {
                public static int ALIQUOTA_IPI = 23144;

                /// <summary>
                /// Two series in steps of five: 23055 and 23060, then 23645 to 23660.
                /// </summary>
                public static class Sinal
                {
                    public static int FRETE = 23645;
                    public static int DESPESA_NAO_INCLUSA = 23650;
                    public static int DESPESA_INCLUSA = 23055;
                    public static int DESPESA_FINANCEIRA = 23655;
                    public static int DESCONTO_GERAL = 23060;
                    public static int DESCONTO_FINANCEIRO = 23660;
                }

                /// <summary>
                /// VALOR is 23050 and PERCENTUAL is 23045, so numeric order does not follow
                /// declaration order.
                /// </summary>
                public static class TipoCalculo
                {
                    public static int VALOR = 23050;
                    public static int PERCENTUAL = 23045;
                }

                public static class CalculadoSobre
                {
                    public static int PRECO_NOTA = 22248;
                    public static int PRECO_LISTA = 22235;
                    public static int MARGEM_ZERO = 23040;
                    public static int PRECO_CUSTO = 22253;
                }
            }

            /// <summary>
            /// From here through Unidade every member is const. Each value is compiled into the
            /// assemblies that reference it, so changing one requires rebuilding them.
            /// </summary>
            public static class AtoFinanceiro
            {
                /// <summary>
                /// Pagar and Receber share member names such as BAIXA and ESTORNO with different
                /// numbers, so the enclosing class must be chosen before comparing.
                /// </summary>
                public static class Pagar
                {
                    public const int PRORROGACAO = 2357;
                    public const int ANTECIPACAO = 2358;
                    public const int BAIXA = 2372;
                    public const int CANCELAMENTO = 2405;
                    public const int CONSOLIDACAO = 2439;
                    public const int DEVOLUCAO = 2407;
                    public const int LUCROS_E_PERDAS = 2399;
                    public const int FECHAMENTO_BORDERO = 2852;
                    public const int AUTORIZACAO = 8127;
                    public const int DESAUTORIZACAO = 8128;
                    public const int ESTORNO = 10066;
                    public const int AGENDAMENTO = 16986;
                    public const int AUTORIZACAO_PAGAMENTO = 20669;
                    public const int ADIANTAMENTO = 23709;
                    public const int CREDITO_ADIANTAMENTO = 23724;
                    public const int TRANSFERENCIA_PARA_CREDITO = 37775;
                    public const int VISTO = 38396;
                }

                public static class Receber
                {
                    /// <summary>
                    /// The first seven values are consecutive, 2717 to 2723, though PRORROGACAO
                    /// comes last in that run rather than in its Pagar position.
                    /// </summary>
                    public const int ANTECIPACAO = 2717;
                    public const int BAIXA = 2718;
                    public const int CANCELAMENTO = 2719;
                    public const int CONSOLIDACAO = 2720;
                    public const int DEVOLUCAO = 2721;
                    public const int LUCROS_E_PERDAS = 2722;
                    public const int PRORROGACAO = 2723;
                    public const int COBRANCA_ESCRITURAL = 18651;
                    /// <summary>
                    /// 12674, against 10066 for Pagar.ESTORNO.
                    /// </summary>
                    public const int ESTORNO = 12674;
                    public const int AUTORIZACAO_RECEBIMENTO = 23550;
                    public const int ADIANTAMENTO = 23739;
                    public const int CREDITO_ADIANTAMENTO = 23744;
                    public const int AJUSTE_DE_DADOS = 27169;
                    public const int DESCONTO_DOC_BANCO = 28364;
                    public const int ALTERACAO_ENCARGOS = 29191;
                    public const int ANTECIPACAO_FINANCEIRA = 29852;
                    public const int BAIXA_DEVOLVIDA = 36219;
                    public const int CREDITO_CARTAO = 36908;
                    public const int TARIFA_ANTECIPADA_COBRANCA_ESCITURAL = 37623;
                    public const int CANCELAMENTO_CREDITO_CARTAO = 37789;
                    public const int TRANSFERENCIA_PARA_DEBITO = 37776;
                    public const int ANTECIPACAO_CARTAO = 38032;
                    public const int RETORNO_MARKETPLACE = 39509;
                }
            }

            public static class BoletoIntegrado
            {
                public const int EXCLUIDO = 38789;
            }

            /// <summary>
            /// 2333 to 2336 are consecutive and sit between Categoria.ENCARGO (2330) and
            /// Categoria.DESCONTO (2337). SOMA_INCONDICIONAL stands apart at 30317.
            /// </summary>
            public static class CalculoEncargo
            {
                public const int SOMA_ABSOLUTA = 2333;
                public const int CALCULO_ABSOLUTO = 2334;
                public const int SOMA_PERCENTUAL = 2335;
                public const int CALCULO_PERCENTUAL = 2336;
                public const int SOMA_INCONDICIONAL = 30317;
            }

            public static class Papel
            {
                public const int FORMA_PAGAMENTO_POR_TIPO_DOCUMENTO = 28996;
                public const int TIPO_DOCUMENTO_AREA_VENDAS = 27789;
                public const int FORMA_PAGAMENTO_AREA_VENDAS = 27788;
                public const int PAPEL_FRETE_POR_PESO = 41442;
            }

            public static class Periodicidade
            {
                public const int MENSAL = 1027;
                public const int QUINZENAL = 1028;
                public const int SEMANAL = 1029;
            }

            public static class Recebimento
            {
                public const int CREDITO = 2976;
                public const int PRINCIPAL = 2977;
            }

            /// <summary>
            /// A single set serves both sides, unlike AtoFinanceiro, which splits Pagar from
            /// Receber.
            /// </summary>
            public static class SituacaoContasReceberPagar
            {
                public const int PAGO = 2346;
                public const int EM_ABERTO = 2347;
                public const int CANCELADO = 2348;
                public const int EM_PAGAMENTO = 2371;
                public const int EFETIVADO = 2396;
                public const int LUCROS_PERDAS = 2401;
                public const int DEVOLVIDO = 2417;
                public const int EXPORTADO = 15473;
                public const int PAGAMENTO_SOLICITADO = 30200;
            }

            public static class SituacaoPrevisao
            {
                public const int PREVISTO = 24172;
                public const int CONFIRMADO = 24182;
                public const int LIBERADO = 24187;
            }

            /// <summary>
            /// CHEQUE through DEVOLUCAO repeat the numbers in Tipo and in PagamentoRecebimento
            /// below. COMPROMISSO repeats Categoria.A_PAGAR_POR_OBRIGACAO.
            /// </summary>
            public static class TipoDocumento
            {
                public const int CHEQUE = 11054;
                public const int AUTORIZACAO_DEBITO_CREDITO = 11055;
                public const int DINHEIRO = 11056;
                public const int DEVOLUCAO = 16550;
                public const int COMPROMISSO = 10307;
                /// <summary>
                /// 31480 here, while Compromisso.CHEQUE_TERCEIROS is 30566; the names match but the
                /// values do not.
                /// </summary>
                public const int CHEQUE_TERCEIROS = 31480;
                public const int NOTA_CREDITO = 8023;

                /// <summary>
                /// Members are in no numeric order. Tax members, conciliation members and payment
                /// forms are mixed in the same group.
                /// </summary>
                public static class Compromisso
                {
                    public const int CARTAO_CREDITO = 16200;
                    public const int FINANCEIRA_CARNE = 26572;
                    public const int FINANCEIRA_CHEQUE = 26578;
                    public const int ADIANTAMENTO = 23669;
                    public const int CHEQUE_TERCEIROS = 30566;
                    /// <summary>
                    /// The conciliation values are 36909 to 36911 plus 37787, so they are not one
                    /// contiguous block.
                    /// </summary>
                    public const int CONCILIACAO_CARTAO_AGUARDANDO_CANCELAMENTO = 37787;
                    public const int CONCILIADO_CANCELAMENTO = 36911;
                    public const int CONCILIADO = 36910;
                    public const int CONCILIACAO_AGUARDANDO_CONFIRMACAO = 36909;
                    public const int PIS_COFINS_CSLL = 38063;
                    public const int CSLL = 26382;
                    public const int COFINS = 20040;
                    public const int PIS = 20039;
                    public const int INSS_RETIDO = 15013;
                    public const int ISS_RETIDO = 14670;
                    public const int IMPOSTO_RENDA = 10896;
                    public const int DUPLICATA = 11828;
                    public const int CHEQUE_PRE_DATADO = 16199;
                }

                public static class DocumentoOrigem
                {
                    public const int TRANSACAO_CARTAO = 36919;
                }

                /// <summary>
                /// Five members repeat the parent's numbers. A switch that lists, for example,
                /// TipoDocumento.CHEQUE and PagamentoRecebimento.CHEQUE as separate case labels
                /// would not compile.
                /// </summary>
                public static class PagamentoRecebimento
                {
                    public const int CHEQUE = 11054;
                    public const int AUTORIZACAO_DEBITO_CREDITO = 11055;
                    public const int DINHEIRO = 11056;
                    public const int DEVOLUCAO = 16550;
                    public const int CHEQUE_TERCEIROS = 31480;
                    public const int PIX = 39615;
                }
            }

            /// <summary>
            /// A_VISTA and ENTRADA are consecutive, 1159 and 1160; A_PRAZO is 2311.
            /// </summary>
            public static class TipoParcela
            {
                public const int A_VISTA = 1159;
                public const int ENTRADA = 1160;
                public const int A_PRAZO = 2311;
            }

            public static class Unidade
            {
                public const int UNIDADE_PADRAO = 10449;
            }
        }

        /// <summary>
        /// Static fields. The simple names CLIENTE, EMPRESA, FILIAL and FORNECEDOR also appear in
        /// Categoria.Parametro.TipoParametro with other numbers.
        /// </summary>
        public static class Classificacao
        {
            public static int ENDERECO = 1070;
            public static int CLIENTE = 2121;
            public static int EMPRESA = 2123;
            public static int FILIAL = 2124;
            public static int FORNECEDOR = 2125;
            /// <summary>
            /// 2128 is also Categoria.PROFISSIONAL_INDICADOR.
            /// </summary>
            public static int REPRESENTANTE = 2128;
            public static int FINANCEIRA = 17752;
            public static int PESSOA = 44;
            public static int OLE = 1005;
            /// <summary>
            /// 17763 is also Categoria.ADMINISTRADORA_CARTOES.
            /// </summary>
            public static int ADMINISTRADORA_CARTOES = 17763;

            public static class Financeiro
            {
                public static int DOCUMENTO_DE_ORIGEM_A_PAGAR = 2472;
                public static int DOCUMENTO_DE_ORIGEM_A_RECEBER = 2473;

                public static class Operacao
                {
                    public static int GERADO_COBRANCA_BANCARIA = 38897;
                    public static int CONFIRMADO = 38785;
                }
            }

            /// <summary>
            /// 1064 to 1069 are consecutive and end just below the parent's ENDERECO (1070).
            /// EMISSAO_RELATORIOS stands apart.
            /// </summary>
            public static class Endereco
            {
                public static int ENTREGA = 1064;
                public static int COBRANCA = 1065;
                public static int CORRESPONDENCIA = 1066;
                public static int RESIDENCIAL = 1067;
                public static int COMERCIAL = 1068;
                public static int FATURAMENTO = 1069;
                public static int EMISSAO_RELATORIOS = 11847;
            }

            /// <summary>
            /// FISICA and JURIDICA are 45 and 46, right after the parent's PESSOA (44).
            /// </summary>
            public static class Pessoa
            {
                public static int FISICA = 45;
                public static int JURIDICA = 46;
            }
        }

        /// <summary>
        /// This group mixes both kinds. The direct fields and the nested classes down to WMS are
        /// static; AdministradoraCartao onward are const.
        /// </summary>
        public static class DadoAdicional
        {
            /// <summary>
            /// 19751 is also the const AdministradoraCartao.MAXIMO_PARCELAS_VENDA_PRAZO.
            /// </summary>
            public static int DIAS_LIMITE_PA_RP_C = 19751;
            public static int OID_OPTANTE_SIMPLES_NACIONAL = 32079;
            public static int CODIGO_MUNICIPIO_IBGE = 30534;
            public static int OID_ADITIVO_ORGAO_PUBLICO = 27154;
            public static int TIPO_ENTE_GOVERNAMENTAL = 41604;
            public static int CLIENTE_MAIS = 39488;
            public static int CODIGO_EMPRESA_FILIAL_NO_ENTERPRISE = 9054;
            public static int TOKEN_PLUGBOLETO_TECNOSPEED = 41151;
            public static int CNPJ_PLUGBOLETO_TECNOSPEED = 41159;
            public static int ACERTO_CONTA_CORRENTE = 31061;
            /// <summary>
            /// 28546 here against 28544 for Categoria.SEGMENTO.
            /// </summary>
            public static int SEGMENTO = 28546;
            public static int TOKEN_WEBHOOK_TECNOSPEED = 41697;
            public static int UTILIZA_LIQUIDACAO_AUTOMATICA_TECNOSPEED = 41698;
            public static int INDENTIFICADOR_BOLETO_TESTE_LIQUIDACAO_AUTOMATICA_TECNOSPEED = 41718;
            public static int VENDEDOR_RELACIONADO = 20202;

            /// <summary>
            /// LATITUDE and LONGITUDE are consecutive.
            /// </summary>
            public static class Endereco
            {
                public static int LATITUDE = 39840;
                public static int LONGITUDE = 39841;
            }

            public static class PessoaFisicaJuridica
            {
                public static int CONTRIBUINTE = 17648;
                public static int DATA_NASCIMENTO = 16353;
            }

            public static class PessoaJuridica
            {
                public static int CNPJ = 9038;
                /// <summary>
                /// 3009, while PessoaFisica.INSCRICAO_ESTADUAL is 28252; the name is the same in
                /// both classes.
                /// </summary>
                public static int INSCRICAO_ESTADUAL = 3009;
                public static int INSCRICAO_SUFRAMA = 18028;
            }

            public static class PessoaFisica
            {
                public static int CPF = 9044;
                public static int INSCRICAO_ESTADUAL = 28252;
            }

            public static class FormaDePagar
            {
                public static int UTILIZADO_NA_COMPRA = 29192;
            }

            public static class Fornecedor
            {
                public static int FRETE_POR_PESO_VALOR_POR_TONELADA = 37949;
            }

            public static class CustoMedio
            {
                public static int DATA_ENCERRAMENTO_CUSTO = 39431;
                public static int DATA_ATUALIZACAO_CUSTO = 16579;
                public static int ANO_PROCESSAMENTO_ESTOQUE = 17217;
                public static int ULTIMO_MES_CUSTO_MEDIO = 16582;
            }

            public static class WMS
            {
                public static int MWS_CODIGO_PARA_CROSS_DOCKING_NO_CD = 40917;
            }

            /// <summary>
            /// The first group here that uses const, so these members can be switch case labels.
            /// </summary>
            public static class AdministradoraCartao
            {
                public const int TIPO_CARTAO_PARA_TEF = 27122;
                public const int MAXIMO_PARCELAS_VENDA_PRAZO = 19751;
                /// <summary>
                /// 36031 here and 36032 in Financeira, consecutive values under the same member
                /// name.
                /// </summary>
                public const int INDISPONIVEL_PARA_RECEBIMENTO_PROPRIO = 36031;
                public const int CONSIDERAR_PAGAMENTO_ANTECIPADO_EMISSAO_NOTA_DEBITO_FATURAMENTO = 41895;
            }

            public static class Cliente
            {
                /// <summary>
                /// AREA_VENDAS appears under three names with three values: Cliente 17832, Filial
                /// 29661 and Usuario 20001.
                /// </summary>
                public const int AREA_VENDAS = 17832;
            }

            public static class Filial
            {
                public const int CENTRO_DISTRIBUICAO = 26804;
                public const int AREA_VENDAS = 29661;
                public const int REGIME_ESPECIAL_ST_CD_GERAL = 38564;
                public const int FILIAL_AUTORIZADA_GERAR_PEDIDO_COMPRA_ENCOMENDA_EXPRESSA = 41372;
                public const int NOME_CERTIFICADO_DIGITAL = 38636;
            }

            public static class Financeira
            {
                public const int INDISPONIVEL_PARA_RECEBIMENTO_PROPRIO = 36032;
            }

            public static class Provincia
            {
                public const int CODIGO_IBGE = 31762;
            }

            public static class SistemaTintometrico
            {
                public const int LEGENDA_COLUNA_SECUNDARIA_CODIGO_COR = 32673;
            }

            /// <summary>
            /// Distinct from the nested Categoria.TipoDocumento; both are reached only through
            /// their full paths.
            /// </summary>
            public static class TipoDocumento
            {
                public const int TIPO_ENCARGO_PADRAO = 22735;
                public const int VALOR_ENCARGO_PADRAO = 22736;
                public const int BLOQUEAR_BAIXA_RECEBIMENTO_CHECKOUT_ECF = 34709;
                public const int EXIGE_INTEGRACAO_CONTABIL_RECEBIMENTO = 36310;
                public const int CONSIDERAR_LOCAL_PORTADOR_RECEBIMENTO_CHECKOUT_ECF = 40416;
                public const int PERMITE_RECEBIMENTO_PROPRIO = 28365;
                public const int EXIGIR_DOCUMENTO_CLIENTE_CREDIARIO = 37193;
                public const int UTILIZADO_PARA_RECEBIMENTO_CHECKOUT = 36786;
            }

            public static class Usuario
            {
                public const int CAIXA_PADRAO = 16139;
                public const int AREA_VENDAS = 20001;
            }
        }

        /// <summary>
        /// Static and consecutive, 40090 to 40093.
        /// </summary>
        public static class SituacaoOrdemProducao
        {
            public static int PENDENTE = 40090;
            public static int EMPRODUCAO = 40091;
            public static int ENCERRADA = 40092;
            public static int CANCELADA = 40093;
        }

        /// <summary>
        /// Static fields in no numeric order. The values run from 22563 to 30945 with gaps.
        /// </summary>
        public static class SituacaoColeta
        {
            public static int SITUACAO_COLETA_AGUARDANDOENVIO = 22563;
            public static int SITUACAO_COLETA_AGUARDANDORETORNO = 22653;
            public static int SITUACAO_COLETA_CANCELADA = 22589;
            public static int SITUACAO_COLETA_ESCOLHIDO = 23469;
            public static int SITUACAO_COLETA_RETORNADA = 22576;
            public static int SITUACAO_COLETA_SUBSTITUIDO_POR_ALTERNATIVO = 30945;
        }

        /// <summary>
        /// Every member below is const.
        /// </summary>
        public static class CalcularPreco
        {
            public static class BaseCalculo
            {
                public const int ICMS = 22271;
                public const int IPI = 22968;
                public const int IPI_ICMS = 22973;
                public const int ST_ANTECIPADA = 36719;
            }

            public static class Calculo
            {
                /// <summary>
                /// Small sequential values 1 to 4. The value 1 is shared with Oid.GERAL,
                /// Oid.RENRETRA and Categoria.GERAL.
                /// </summary>
                public const int PRECONFCOMPRA = 1;
                public const int PRECOCUSTO = 2;
                public const int PRECOMARGEMZERO = 3;
                public const int PRECOVENDA = 4;
            }

            public static class TipoPesquisa
            {
                public const int DESCONTOGERAL = 23718;
                public const int VALORIPI = 23147;
                public const int CREDITOICMS = 23151;
                public const int DEBITOICMS = 23154;
                public const int VALORSUBSTITUICAO = 23157;
                public const int ICMSDESPESASNAOINCLUS = 23160;
                public const int BONIFICACAO = 23163;
                public const int ICMSBONIFICACAO = 23166;
                public const int PERCENTUALBASEICMS = 23188;
                public const int ALIQUOTAICMS = 23198;
                public const int IPISOBREFRETE = 23504;
                /// <summary>
                /// 90000 to 90004 form a consecutive block apart from the 23xxx members above.
                /// </summary>
                public const int DESPESAFINANCEIRA = 90000;
                public const int DESCONTOFINANCEIRO = 90001;
                public const int FRETE = 90002;
                public const int DESPESASINCLUSAS = 90003;
                public const int DESPESASNAOINCLUSAS = 90004;
            }
        }

        /// <summary>
        /// 1071 to 1076 are consecutive and follow Classificacao.ENDERECO (1070). The last three
        /// members stand apart.
        /// </summary>
        public static class Comunicacao
        {
            public const int TELEFONE = 1071;
            public const int FAX = 1072;
            public const int EMAIL = 1073;
            public const int CAIXA_POSTAL = 1074;
            public const int CELULAR = 1075;
            public const int INTERNET = 1076;
            public const int EMAIL_NFE = 32979;
            public const int EMAIL_INTRANET = 34362;
            public const int WHATSAPP = 39619;
        }
    }
}
