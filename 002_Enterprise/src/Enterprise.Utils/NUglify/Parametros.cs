namespace Enterprise.Utils
{
    public partial class Parametros
    {
        /// <summary>
        /// Keys of fixed-asset parameters, grouped into Empresa, Filial, Geral and Usuario. All of
        /// them are const, so each value is compiled into every assembly that references it.
        /// Changing a key string therefore means rebuilding those assemblies too; otherwise they
        /// keep the old string.
        /// </summary>
        public static class AtivoFixo
        {
            /// <summary>
            /// Company-level fixed-asset keys. Each of the five currency slots has its own key,
            /// ATIVOFIXO_MOEDA1 through ATIVOFIXO_MOEDA5.
            /// </summary>
            public static class Empresa
            {
                /// <summary>Moeda1 </summary>
                public const string ATIVOFIXO_MOEDA1 = "ATIVOFIXO_MOEDA1";
                /// <summary>Moeda2</summary>
                public const string ATIVOFIXO_MOEDA2 = "ATIVOFIXO_MOEDA2";
                /// <summary>Moeda3</summary>
                public const string ATIVOFIXO_MOEDA3 = "ATIVOFIXO_MOEDA3";
                /// <summary>Moeda4</summary>
                public const string ATIVOFIXO_MOEDA4 = "ATIVOFIXO_MOEDA4";
                /// <summary>Moeda5</summary>
                public const string ATIVOFIXO_MOEDA5 = "ATIVOFIXO_MOEDA5";
                /// <summary>Integrar contabilidade </summary>
                public const string INTCONT = "INTCONT";
                /// <summary>Conta Contábil ITCT </summary>
                public const string CONTITCT = "CONTITCT";

                /// <summary>
                /// The key repeats the member name exactly. Renaming the member alone leaves the
                /// key string unchanged, and changing the string changes the key.
                /// </summary>
                public const string ATIVO_FIXO_BLOQUEAR_CADASTRO_SEM_DADOS_INCORPORACAO = "ATIVO_FIXO_BLOQUEAR_CADASTRO_SEM_DADOS_INCORPORACAO";
            }

            /// <summary>
            /// Branch-level fixed-asset keys. APURA_CIAP_MES_BAIXA and
            /// ATIVO_FIXO_PARTICIPA_AUTOMACAO_CIAP both concern CIAP, but they are independent
            /// keys.
            /// </summary>
            public static class Filial
            {
                /// <summary> Permite produtos como patrimonio</summary>
                public const string ATIVO_FIXO_PERMITE_PRODUTOS_COMO_PATRIMONIO = "ATIVO_FIXO_PERMITE_PRODUTOS_COMO_PATRIMONIO";
                /// <summary> Mês da geração da apuração CIAP </summary>
                public const string APURA_CIAP_MES_BAIXA = "APURA_CIAP_MES_BAIXA";
                /// <summary> Plano Contábil padrão para o ativo Fixo </summary>
                public const string PLANO_CONTABIL_ATIVO = "PLANO_CONTABIL_ATIVO";
                /// <summary> Plano Gerêncial padrão para o ativo Fixo </summary>
                public const string PLANO_GERENCIAL_ATIVO = "PLANO_GERENCIAL_ATIVO";
                /// <summary> Último número de página do Razão do ativo Fixo </summary>
                public const string ULTIMA_PAGINA_RAZAO_ATIVOFIXO = "ULTIMA_PAGINA_RAZAO_ATIVOFIXO";
                /// <summary> Permite que o patrimonio entre na rotina de rotação de estoque </summary>
                public const string ATIVO_FIXO_PARTICIPA_AUTOMACAO_CIAP = "ATIVO_FIXO_PARTICIPA_AUTOMACAO_CIAP";

            }
            /// <summary>
            /// General fixed-asset keys. GERAR_LANC_CONTABIL_GERNCIAL_ATIVO_FIXO is spelled
            /// GERNCIAL in both member name and key string, and a lookup must match that spelling
            /// exactly.
            /// </summary>
            public static class Geral
            {
                /// <summary> Conta contábil gravada na movimentacao de Ativo Fixo </summary>
                public const string CONTA_REDUZIDA_ATIVO_FIXO = "CONTA_REDUZIDA_ATIVO_FIXO";
                /// <summary>Mostrara a lista de anexos da Operacao de Patrimonio</summary>
                public const string MOSTRAR_LISTA_ANEXOS_OPERACOES_PATRIMONIO = "MOSTRAR_LISTA_ANEXOS_OPERACOES_PATRIMONIO";
                /// <summary>Gravar histórico de troca de local fisico do patrimonio</summary>
                public const string GRAVAR_HISTORICO_LOCAL_FISICO_PATRIMONIO = "GRAVAR_HISTORICO_LOCAL_FISICO_PATRIMONIO";
                /// <summary>Gerar lançamentos contábeis e gerenciais de ativo Fixo </summary>
                public const string GERAR_LANC_CONTABIL_GERNCIAL_ATIVO_FIXO = "GERAR_LANC_CONTABIL_GERNCIAL_ATIVO_FIXO";
            }
            /// <summary>
            /// The only user-scope key among the fixed-asset parameters.
            /// </summary>
            public static class Usuario
            {
                public const string PERMITE_ALTERAR_CODIGO_PATRIMONIO_ATIVO_FIXO = "PERMITE_ALTERAR_CODIGO_PATRIMONIO_ATIVO_FIXO";
            }
        }

        /// <summary>
        /// Purchasing and projects keys. Unlike the const keys of AtivoFixo and NucleoFinanceiro,
        /// these two are static fields, so their values are taken at run time from the
        /// initializers.
        /// </summary>
        public static class GestaoDeComprasProjetos
        {
            public static class Filial
            {
                /// <summary>
                /// The two keys differ only in FRETE versus DESPESA. One covers freight and the
                /// other covers expenses included in the supplier pickup return.
                /// </summary>
                public static string TIPO_PESQUISA_FRETE_INCLUSO_RETORNO_COLETA_FORNECEDOR = "TIPO_PESQUISA_FRETE_INCLUSO_RETORNO_COLETA_FORNECEDOR";
                public static string TIPO_PESQUISA_DESPESA_INCLUSA_RETORNO_COLETA_FORNECEDOR = "TIPO_PESQUISA_DESPESA_INCLUSA_RETORNO_COLETA_FORNECEDOR";
            }
        }

        /// <summary>
        /// Keys of the branch settings for the NFS-e SaaS manager connection. The constants are key
        /// names only; no group, user, password, server, port or wait-time value appears here.
        /// </summary>
        public static class NucleoFinanceiro
        {
            public static class Filial
            {
                public const string NFSE_GRUPO_MANAGER_SAAS = "NFSE_GRUPO_MANAGER_SAAS";
                /// <summary>
                /// This string is the key name of the password setting, not a password.
                /// </summary>
                public const string NFSE_SENHA_MANAGER_SAAS = "NFSE_SENHA_MANAGER_SAAS";
                public const string NFSE_USUARIO_MANAGER_SAAS = "NFSE_USUARIO_MANAGER_SAAS";
                public const string NFSE_SERVIDOR_MANAGER_SAAS = "NFSE_SERVIDOR_MANAGER_SAAS";
                public const string NFSE_PORTA_MANAGER_SAAS = "NFSE_PORTA_MANAGER_SAAS";
                public const string NFSE_TEMPO_ESPERA_MANAGER_SAAS = "NFSE_TEMPO_ESPERA_MANAGER_SAAS";
            }
        }

        /// <summary>
        /// Billing keys, split into Empresa, Filial and Geral. The same concept can have different
        /// keys in different groups. The unformatted incoming invoice number is NUMNFENT under
        /// Filial but NUM_NF_ENTRADA_SEM_FORMATACAO under Geral.
        /// </summary>
        public static class Faturamento
        {
            #region class InformacoesAdicionaisEmpresa
            /// <summary>
            /// Company-level billing key. Like the rest of Faturamento it is a static field, not
            /// const.
            /// </summary>
            public static class Empresa
            {
                /// <sinopse>
                /// Utilizar unidade comercial como exportação
                /// </sinopse>
                public static string UTILIZAR_UNIDADE_COMERCIAL_EXPORTACAO = "UTILIZAR_UNIDADE_COMERCIAL_EXPORTACAO";
            }
            #endregion

            #region class InformacoesAdicionaisFilial
            /// <summary>
            /// Keys of per-branch billing parameters. Member names and key strings often differ, so
            /// go by the string. For example, NUMERO_LINHAS_TEXTO_LIVRE holds "NLTEXLIV",
            /// MENSAGEM_LOCAL_DIFERENTE holds "MENLOCDIF", and PASTA_ARQUIVOS_XML_MDFE holds
            /// "PASTA_ARQUIVOS_XML_MDF-E", with a hyphen the member name lacks.
            /// PASTA_EXPORTAÇÃO_NF_IMPRESSAO carries Ç and Ã in its key, so that key is not plain
            /// ASCII. These are static fields rather than const: each value is read at run time,
            /// and none of them can serve as a switch case label or an attribute argument.
            /// </summary>
            public static class Filial
            {
                /// <summary> Número de linhas no campo texto livre </summary>
                public static string NUMERO_LINHAS_TEXTO_LIVRE = "NLTEXLIV";
                /// <summary> Número de colunas no campo texto livre </summary>
                public static string NUMERO_COLUNAS_TEXTO_LIVRE = "NCTEXLIV";
                /// <summary> Usa a data de saída para o cálculo do vencimento </summary>
                public static string USA_DATA_SAIDA_PARA_CALCULO_VENCIMENTO = "USADTSAIDA";
                /// <summary> Imprime mensagem em relação ao local de destino e entrega </summary>
                public static string IMPRIME_MENSAGEM = "IMPRMENS";
                /// <summary>
                /// The key is the abbreviation "MENLOCDIF", not the member name.
                /// </summary>
                public static string MENSAGEM_LOCAL_DIFERENTE = "MENLOCDIF";
                public static string TODAS_FORMAS_PAGTO_VENDA_SEM_ORCAMENTO_CHECKOUT = "TODAS_FORMAS_PAGTO_VENDA_SEM_ORCAMENTO_CHECKOUT";
                /// <summary> Remove textos não obrigatórios do campo texto livre </summary>
                public static string REMTEXLIV = "REMTEXLIV";
                /// <summary> Código da CST para o continente </summary>
                public static string CODICMSCO = "CODICMSCO";
                /// <summary> Número da nota de entrada sem a formatação </summary>
                public static string NUMNFENT = "NUMNFENT";
                /// <summary> Número atual da nota de complementação/ajuste </summary>
                public static string NUMATUALNF = "NUMATUALNF";
                /// <summary> Tamanho do descrição do produto </summary>
                public static string TAMDESCPRO = "TAMDESCPRO";
                /// <summary> Número da autorização da nota fiscal </summary>
                public static string NUMAUTNF = "NUMAUTNF";
                /// <summary> Número da autorização da nota fiscal eletrônica </summary>
                public static string NUMAUTNFE = "NUMAUTNFE";
                /// <summary> Código do tipo de pagamneto de transferência </summary>
                public static string CODTRANPA = "CODTRANPA";
                /// <summary> Código do meio de transferência </summary>
                public static string CODMETRA = "CODMETRA";
                /// <summary> Mostra CFP na impressão </summary>
                public static string MAICFPIMP = "MAICFPIMP";
                /// <summary> Máximo de pacelas no documento </summary>
                public static string MAXNFDUPL = "MAXNFDUPL";
                /// <summary> Data de emissão </summary>
                public static string PADEMISNF = "PADEMISNF";
                /// <summary> Data de emissão da SD </summary>
                public static string PADEMISNFSD = "PADEMISNFSD";
                /// <summary> Desdobra as duplicatas </summary>
                public static string DESDOBDUP = "DESDOBDUP";
                /// <summary> Código da filial das  duplicidades </summary>
                public static string CODFILDUPL = "CODFILDUPL";
                /// <summary> Informação da descrição da mercadoria </summary>
                public static string DESCMERC = "DESCMERC";
                /// <summary> Informação da descrição da mercadoria referente a exportação </summary>
                public static string DESCMERCE = "DESCMERCE";
                /// <summary> Caracteristica do volume </summary>
                public static string CARACVOLE = "CARACVOLE";
                /// <summary>
                /// This is a separate key from NLTEXLIV (NUMERO_LINHAS_TEXTO_LIVRE). The two
                /// strings differ only by the trailing E and are not the same entry.
                /// </summary>
                public static string NLTEXLIVE = "NLTEXLIVE";
                /// <summary> Informação de serviço diferente </summary>
                public static string SERVDIFE = "SERVDIFE";
                /// <summary> Linha do serviço </summary>
                public static string LINSERV = "LINSERV";
                /// <summary> Coluna do serviço </summary>
                public static string COLSERV = "COLSERV";
                /// <summary>
                /// This is separate from NCTEXLIV (NUMERO_COLUNAS_TEXTO_LIVRE) and differs only by
                /// the trailing E.
                /// </summary>
                public static string NCTEXLIVE = "NCTEXLIVE";
                /// <summary> Número permite alterar a nota fiscal fatura </summary>
                public static string ALTNRONF = "ALTNRONF";
                /// <summary> Quantidade de itens </summary>
                public static string QUANTITEM = "QUANTITEM";
                /// <summary> Mensagem </summary>
                public static string MENSAG = "MENSAG";
                /// <summary> Nota fiscal serie de serviço </summary>
                public static string SERIENFSD = "SERIENFSD";
                /// <summary> Página da nota </summary>
                public static string PAGINANF = "PAGINANF";
                /// <summary> Tipo de operação de transferência </summary>
                public static string TPOTRANSF = "TPOTRANSF";
                /// <summary> Tipo de operação de outra saídas </summary>
                public static string TPOOUTSAI = "TPOOUTSAI";
                /// <summary> Tipo de operação de devolução </summary>
                public static string TPODEVOLU = "TPODEVOLU";
                /// <summary> Conta contábil da nota de saída </summary>
                public static string ALCLINF = "ALCLINF";
                /// <summary> Serie da duplicata </summary>
                public static string DUPLINF = "DUPLINF";
                /// <summary> Número do documento fiscal </summary>
                public static string IMPFISCAL = "IMPFISCAL";
                /// <summary> Desconto do ICMS </summary>
                public static string DISCICMS = "DISCICMS";
                /// <summary> Código fiscal </summary>
                public static string CODFISC = "CODFISC";
                /// <summary> Mensagem do pagamento </summary>
                public static string MENSPAG = "MENSPAG";
                /// <summary> Mensagem do pagamento, campo 2 e 3 respectivamente com a mesma descrição </summary>
                public static string CODMENSAG = "CODMENSAG";
                public static string CALCQTVOL = "CALCQTVOL";
                /// <summary> Mensagem para a suframa </summary>
                public static string MENSAGEMSUFRAMA = "MENSAGEMSUFRAMA";
                /// <summary> Caracteristica de volume </summary>
                public static string CARACVOL = "CARACVOL";
                /// <summary>Tamanho da descrição da mensagem da nota fiscal impressa</summary>
                public static string TAMANHO_DESCRICAO_MENSAGEM_NF = "TAMANHO_DESCRICAO_MENSAGEM_NF";
                /// <summary>Integra edição do pedido na nota fiscal</summary>
                public static string ALTPEDNF = "ALTPEDNF";
                /// <summary>
                /// This is a distinct key from NUMATUALNF, because the SERV suffix makes it a
                /// different string. The two numbers are not the same entry.
                /// </summary>
                public static string NUMATUALNFSERV = "NUMATUALNFSERV";
                public static string DESCONTO_POR_PRODUTO_ECF = "DESCONTO_POR_PRODUTO_ECF";
                public static string UTILIZA_PRECO_CLIENTE = "UTILIZA_PRECO_CLIENTE";
                public static string TIPO_FRETE_PADRAO = "TIPO_FRETE_PADRAO";
                public static string TPO_SAIDA_REQUISICAO = "TPO_SAIDA_REQUISICAO";
                public static string TPO_OUTRAS_ENTRADAS = "TPO_OUTRAS_ENTRADAS";
                public static string PERCENTUAL_MINIMO_VENDEDOR_EXTERNO = "PERCENTUAL_MINIMO_VENDEDOR_EXTERNO";
                public static string NUMERO_NF_AUT_RMA = "NUMERO_NF_AUT_RMA";
                public static string SERIE_NF_AUT_RMA = "SERIE_NF_AUT_RMA";
                public static string TPO_CREDITO_FORNECEDOR = "TPO_CREDITO_FORNECEDOR";
                public static string NUMNFSD = "NUMNFSD";
                /// <summary>
                /// Five separate keys, one for each sales summary class position from PRIMEIRA to
                /// QUINTA. No single key holds all five.
                /// </summary>
                public static string PRIMEIRA_CLASSE_RESUMO_VENDAS = "PRIMEIRA_CLASSE_RESUMO_VENDAS";
                public static string SEGUNDA_CLASSE_RESUMO_VENDAS = "SEGUNDA_CLASSE_RESUMO_VENDAS";
                public static string TERCEIRA_CLASSE_RESUMO_VENDAS = "TERCEIRA_CLASSE_RESUMO_VENDAS";
                public static string QUARTA_CLASSE_RESUMO_VENDAS = "QUARTA_CLASSE_RESUMO_VENDAS";
                public static string QUINTA_CLASSE_RESUMO_VENDAS = "QUINTA_CLASSE_RESUMO_VENDAS";

                // Centro de custo órgão público
                public static string CM_ORGAO_PUBLICO = "CM_ORGAO_PUBLICO";

                public static string FATURAMENTO_SIMPLES_REMESSA = "FATURAMENTO_SIMPLES_REMESSA";
                public static string FATURAMENTO_SERIE_SERVICO = "FATURAMENTO_SERIE_SERVICO";
                public static string FATURAMENTO_TEXTO_PADRAO_SERVICO = "FATURAMENTO_TEXTO_PADRAO_SERVICO";

                /// <summary>Número atual da nota de compromissos próprios</summary>
                public static string NUMATUALNFPROPRIOS = "NUMATUALNFPROPRIOS";

                /// <summary>Caso esteja marcado, numeração automática das NF outros documentos</summary>
                public static string NUMERA_OUTROS_DOCUMENTOS_NF = "NUMERA_OUTROS_DOCUMENTOS_NF";

                /// <summary>Numerar a nota através do número das duplicatas</summary>
                public static string NUMERARPELADUPLICATA = "NUMERARPELADUPLICATA";

                /// <summary>Percentual de desconto no orçamento</summary>
                public static string PERCENTUAL_DESCONTO_ORCAMENTO = "PERCENTUAL_DESCONTO_ORCAMENTO";

                /// <summary>Desconto adicional no orçamento</summary>
                public static string DESCONTO_ADICIONAL_ORCAMENTO = "DESCONTO_ADICIONAL_ORCAMENTO";

                /// <summary>Exibe o valor do ICMS na impressão da nota fiscal / cupom fiscal</summary>
                public static string DESTACAR_ICMS_NF_CUPOM_FISCAL = "DESTACAR_ICMS_NF_CUPOM_FISCAL";

                /// <summary>Permitir alterar o tipo de documento da operação nas telas de saídas e vendas ECF</summary>
                public static string PERMITIR_ALTERAR_TIPODOC_SAIDAS_VENDAS = "PERMITIR_ALTERAR_TIPODOC_SAIDAS_VENDAS";

                /// <summary>Número do pedido padrão</summary>
                public static string NUMERO_PEDIDO_PADRAO = "NUMERO_PEDIDO_PADRAO";

                /// <summary>Diretorio para exportação do Aplicativo de Nota Fiscal para outras impressoras que não são de Matriciais </summary>
                public static string PASTA_EXPORTAÇÃO_NF_IMPRESSAO = "PASTA_EXPORTAÇÃO_NF_IMPRESSAO";

                /// <summary>Formulário da NF para Impressão que a Filial está numerando as NF </summary>
                public static string FORMULARIO_NF_IMPRESSAO = "FORMULARIO_NF_IMPRESSAO";

                /// <summary> Validade do Blocao de Formulário da NF que a filial está utilizando  </summary>
                public static string VALIDADE_FORMULARIO_NF = "VALIDADE_FORMULARIO_NF";

                public static string IMPRIMIR_NA_NF_SAIDA_DADOS_NF_COMPRA = "IMPRIMIR_NA_NF_SAIDA_DADOS_NF_COMPRA";

                /// <summary>Grava log de movimentação de estoque na nota fiscal</summary>
                public static string GERAR_LOG_MOVIMENTACAO_ESTOQUE = "GERAR_LOG_MOVIMENTACAO_ESTOQUE";

                /// <summary>Percentual (+/-) de ajuste no preco unitário do produto extraído na Nota de Entrada</summary>
                public static string PERCENTUAL_AJUSTE_NF_ENTRADA = "PERCENTUAL_AJUSTE_NF_ENTRADA";

                /// <summary>Inclui o valor do orçamento no caixa ao receber o orçamento à vista.</summary>
                public static string ECF_INCLUIR_ITENS_CAIXA_ORCAMENTO_A_VISTA = "ECF_INCLUIR_ITENS_CAIXA_ORCAMENTO_A_VISTA";

                /// <summary>Valida o barras e a quantidade dos itens na tela de Conferência</summary>
                public static string CONFERENCIA_ENTRADA_POR_PRODUTO = "CONFERENCIA_ENTRADA_POR_PRODUTO";

                /// <summary>Imprimir ST nos itens de venda, sendo esta impressão obrigatória para qualquer estado de venda</summary>
                public static string IMPRIMIR_ST_ITEM_VENDA = "IMPRIMIR_ST_ITEM_VENDA";

                /// <summary>Informar a ST na tela de comprovante de transferência</summary>
                public static string INFORMAR_ST_CONFIRMACAO_TRANSFERENCIA = "INFORMAR_ST_CONFIRMACAO_TRANSFERENCIA";

                /// <summary>Parâmetro de Filial com o Tipo de Operação do estoque de Outras Saídas para geração das Bonificações RMA</summary>
                public static string TPO_OUTRAS_SAIDAS_BONIFICACAO_RMA = "TPO_OUTRAS_SAIDAS_BONIFICACAO_RMA";

                /// <summary>Reduzir a base do ICMS próprio em notas de venda onde incide ICMS-ST</summary>
                public static string REDUCAO_BASE_APENAS_ST_VENDA = "REDUCAO_BASE_APENAS_ST_VENDA";

                /// <summary>Texto padrão para complementar devoluções de venda quando o cliente deseja receber crédito</summary>
                public static string TEXTO_PADRAO_RESSARCIMENTO_CREDITO = "TEXTO_PADRAO_RESSARCIMENTO_CREDITO";

                /// <summary>Habilita para o operador a digitação do número atual do cupom fiscal a qual será utilizada para a numeração da nota fiscal de saída</summary>
                public static string NUMERACAO_AUTOMATICA_NF_MONTAGEM = "NUMERACAO_AUTOMATICA_NF_MONTAGEM";

                /// <summary> Série NF-e saída configurada para filial </summary>
                public static string SERIE_NF_SAIDA_ELETRONICA = "SERIE_NF_SAIDA_ELETRONICA";

                /// <summary> Estados de destino do cliente ao qual o item será impresso no campo ST da venda </summary>
                public static string ESTADOS_DESTINO_IMPRIMIR_ST_ITEM_VENDA = "ESTADOS_DESTINO_IMPRIMIR_ST_ITEM_VENDA";

                /// <summary> Mensagem que deverá ser impressa, na NF, quando da emissão da NF de transporte terceirizado </summary>
                public static string MENSAGEM_NF_FRETE_TERCEIRIZADO = "MENSAGEM_NF_FRETE_TERCEIRIZADO";

                /// <summary>Imprimir o ICMS-ST da venda na confirmação da transferência na entrada</summary>
                public static string IMPRIMIR_ST_ENTRADA_NA_VENDA = "IMPRIMIR_ST_ENTRADA_NA_VENDA";

                /// <summary>Inativa campo de alteração da Filial e Filial Aplicativo na tela de troca de Filiais no Recebimento de Títulos a Receber Antecipado.</summary>
                public static string BLOQUEAR_ALTERACAO_FILIAL_NF_RECEBIMENTO_ANTECIPADO = "BLOQUEAR_ALTERACAO_FILIAL_NF_RECEBIMENTO_ANTECIPADO";

                /// <summary>Aplica desconto geral nos produtos que estão em oferta na tela de Efetuar Venda.</summary>
                public static string ECF_APLICAR_DESCONTO_GERAL_PRODUTO_OFERTA = "ECF_APLICAR_DESCONTO_GERAL_PRODUTO_OFERTA";

                /// <sinopse>
                /// Valida o limite do desconto na tela de efetuar venda separado por vendedor e por filial.
                /// </sinopse>
                public static string ECF_VALIDAR_ALCADA_DESCONTO = "ECF_VALIDAR_ALCADA_DESCONTO";

                /// <sinopse>Mensagem Venda CAEMG que será impressa na NF para Clientes envolvindo o Convênio 76</sinopse>
                public static string MENSAGEM_VENDA_CAEMG = "MENSAGEM_VENDA_CAEMG";

                /// <sinopse>
                /// Data inicial do cálculo do ST nas vendas do SP para SP.
                /// </sinopse>
                public static string DATAINICIALCALCULOSTVENDASSPSP = "DATAINICIALCALCULOSTVENDASSPSP";

                /// <sinopse>
                /// Percentual do cálculo do ST nas vendas do SP para SP.
                /// </sinopse>
                public static string PERCENTUALCALCULOSTVENDASSPSP = "PERCENTUALCALCULOSTVENDASSPSP";

                /// <sinopse>Tratar percentual de ajuste na nota de fatura .</sinopse>
                public static string TRATAR_PERCENTUAL_AJUSTE_NOTA_FATURAMENTO = "TRATAR_PERCENTUAL_AJUSTE_NOTA_FATURAMENTO";

                /// <sinopse>Percentual de ajuste na nota de fatura.</sinopse>
                public static string PERCENTUAL_AJUSTE_NOTA_FATURAMENTO = "PERCENTUAL_AJUSTE_NOTA_FATURAMENTO";

                /// <sinopse>Percentual de Desconto Máximo permitido na Venda sem Pedido na FatSimplificado.</sinopse>
                public static string DESCONTO_MAXIMO_ECF_VENDA_SEM_PEDIDO = "DESCONTO_MAXIMO_ECF_VENDA_SEM_PEDIDO";

                /// <sinopse>Possibilita gravar a diferença da devolução em crédito para o cliente.</sinopse>
                public static string PERMITIR_DEVOLVER_DIFERENCA_CREDITO_DEVOLUCAO = "PERMITIR_DEVOLVER_DIFERENCA_CREDITO_DEVOLUCAO";

                /// <sinopse>Valor máximo equivalente a diferença da devolução em crédito para o cliente.</sinopse>
                public static string VALOR_MAXIMO_DEVOLVIDO_DIFERENCA_CREDITO_DEVOLUCAO = "VALOR_MAXIMO_DEVOLVIDO_DIFERENCA_CREDITO_DEVOLUCAO";

                /// <sinopse>Tipo de crédito permitido a gerar no caso da devolução maior que a saída.</sinopse>
                public static string TIPO_CREDITO_PERMITIDO_DEVOLUCAO_VENDA = "TIPO_CREDITO_PERMITIDO_DEVOLUCAO_VENDA";

                public static string BLOQUEIA_EMISSAO_NF_REMESSA = "BLOQUEIA_EMISSAO_NF_REMESSA";

                /// <sinopse>Valida se a filial da Nota está no mesmo estado do cliente.</sinopse>
                public static string BLOQUEIA_CLIENTE_FILIAL_EMPRESA = "BLOQUEIA_CLIENTE_FILIAL_EMPRESA";

                /// <sinopse>Dispensar a reimpressão do comprovante de expedição da carga.</sinopse>
                public static string DISPENSA_REIMPRESSAO_COMPROVANTE_EXPEDICAO = "DISPENSA_REIMPRESSAO_COMPROVANTE_EXPEDICAO";

                /// <sinopse>Torna obrigatória a Seleção/Inclusãio da Lotes de pallets e Contrato de Produção antes da Montagem de carga.</sinopse>
                public static string OBRIGATORIO_SELECIONAR_LOTES_ANTES_MONTAGEM_CARGA = "OBRIGATORIO_SELECIONAR_LOTES_ANTES_MONTAGEM_CARGA";

                /// <sinopse> Codigo de produto da nota fiscal </sinopse>
                public static string CODIGO_PRODUTO_NFE = "CODIGO_PRODUTO_NFE";

                public static string NFE_TIPO_EMISSAO = "NFE_TIPO_EMISSAO";

                /// <sinopse>Tipo de operação utilizado na transferência loja para depósito.</sinopse>
                public static string TPO_TRANSFERENCIA_LOJA_DEPOSITO = "TPO_TRANSFERENCIA_LOJA_DEPOSITO";

                /// <sinopse> Caminho que será usado para auto importação dos arquivos do traço </sinopse>
                public static string PASTA_IMPORTACAO_TRACO = "PASTA_IMPORTACAO_TRACO";

                /// <sinopse>Seta o layout da nota a ser impressa: opcoes: "sintetica", "analitica", "contratodevenda", "produto"</sinopse>
                public static string MODELO_DANFE_IMPRESSAO = "MODELO_DANFE_IMPRESSAO";

                /// <sinopse>Antes de imprimir a DANFE do produto, verificar se o mesmo está com código diferenciado e imprimir o código diferenciado.</sinopse>
                public static string IMPRIME_CODIGO_DIFERENCIADO = "IMPRIME_CODIGO_DIFERENCIADO";

                /// <sinopse>Essa propriedade busca o que será colocado no TAG 'CRT' das notas fiscais eletrônicas. </sinopse>
                public static string CODIGO_REGIME_TRIBUTARIO = "CODIGO_REGIME_TRIBUTARIO";

                /// <sinopse>Número atual de nota fiscal para uso da NFE. </sinopse>
                public static string NUMATUAL_NFE_SAIDA = "NUMATUAL_NFE_SAIDA";

                /// <sinopse>Número atual de nota fiscal de ENTRADA para uso da NFE. </sinopse>
                public static string NUMATUAL_NFE_ENTRADA = "NUMATUAL_NFE_ENTRADA";

                /// <sinopse> Tipos de Entrega da Negociação de Compras Válida </sinopse>
                public static string TIPOS_ENTREGA_NEGOCIACAO_COMPRAS = "TIPOS_ENTREGA_NEGOCIACAO_COMPRAS";

                public static string TRABALHA_TRANSPORTADORA_POR_ITEM = "TRABALHA_TRANSPORTADORA_POR_ITEM";

                /// <sinopse>Obter a quantidade em volumes do item de nota através do campo 'Embalagem' no cadastro de produtos</sinopse>
                public static string OBTER_VOLUME_CADASTRO_PRODUTOS = "OBTER_VOLUME_CADASTRO_PRODUTOS";
                public static string VALIDAR_FORMA_PAGAMENTO_DEVOLUCAO = "VALIDAR_FORMA_PAGAMENTO_DEVOLUCAO";
                public static string TEMPO_LEITORA_CODIGO_BARRAS = "TEMPO_LEITORA_CODIGO_BARRAS";
                public static string CALCULA_ST_PELO_CUSTO = "CALCULA_ST_PELO_CUSTO";
                public static string NUMERA_CONTAS_A_PAGAR_NF = "NUMERA_CONTAS_A_PAGAR_NF";
                public static string VERSAO_DA_NFE = "VERSAO_DA_NFE";
                public static string CONTA_RECEBER_NOME_CLIENTE_VENDAS_CARTAO = "CONTA_RECEBER_NOME_CLIENTE_VENDAS_CARTAO";

                /// <sinopse>Habilitar / Desabilitar a opção de monitorar a impressão da DANFE da NF-e Modelo 55</sinopse>
                public static string UTILIZA_MONITOR_IMPRESSAO_DANFE = "UTILIZA_MONITOR_IMPRESSAO_DANFE";

                /// <sinopse>Impede a emissão de de nota para CPFs (Pessoas físicas)</sinopse>
                public static string BLOQUEIA_PESSOA_FISICA_NF = "BLOQUEIA_PESSOA_FISICA_NF";

                /// <sinopse>Ao exibir a tela para cálculo do icms/icmsst na venda, separa pela filial a configurar o destaque do icmsst na nota fiscal por folha de ressarcimento</sinopse>
                public static string SEPARAR_ICMS_ST_ICMS_DADOS_ADICIONAIS_NF_VENDA = "SEPARAR_ICMS_ST_ICMS_DADOS_ADICIONAIS_NF_VENDA";

                /// <sinopse>Solicitar a senha do operador para cancelar uma NF de Entrada ou Saída, caso tente cancelar uma NF que foi emitida em um periodo já fechado.</sinopse>
                public static string SOLICITAR_SENHA_CANCELAMENTO_NF_ENTRADA_SAIDA = "SOLICITAR_SENHA_CANCELAMENTO_NF_ENTRADA_SAIDA";

                /// <sinopse>Habilitar/Desabiltar a impressão da filial de entrega no Impresso de Cupom não fiscal (Impcpvend.dot) durante a venda com pedidos de venda.</sinopse>
                public static string IMPRIMIR_FILIAL_ENTREGA_CUPOM_NAO_FISCAL = "IMPRIMIR_FILIAL_ENTREGA_CUPOM_NAO_FISCAL";

                /// <sinopse>Habilita ou não a emissão do cupom não fiscal no caso Emissão Cupom e Nota Fiscal de Venda.</sinopse>
                public static string IMPRIMIR_CUPOM_NAO_FISCAL_EMISSAO_CUPOM_E_NF_FISCAL = "IMPRIMIR_CUPOM_NAO_FISCAL_EMISSAO_CUPOM_E_NF_FISCAL";

                /// <sinopse>Último número da NFC-e. </sinopse>
                public static string NUMERO_ATUAL_NFCE_SAIDA = "NUMERO_ATUAL_NFCE_SAIDA";

                /// <sinopse>Série da Nota Fiscal Eletrônica de Consumidor (NFC-e)</sinopse>
                public static string SERIE_NFCE_SAIDA = "SERIE_NFCE_SAIDA";

                /// <sinopse>Configura o valor máximo do comprovante, caso deseja aplicar uma restrição. Tendo como base, o comprovante da NFC-e. </sinopse>
                public static string VALOR_MAXIMO_NFCE = "VALOR_MAXIMO_NFCE";
                /// <summary>
                /// A limit separate from VALOR_MAXIMO_NFCE, for NFC-e issued without a recipient.
                /// The two keys are independent entries.
                /// </summary>
                public static string VALOR_MAXIMO_NFCE_SEM_DESTINATARIO = "VALOR_MAXIMO_NFCE_SEM_DESTINATARIO";

                /// <sinopse>Série do MDF-e para filial numerar</sinopse>
                public static string SERIE_MDFE = "SERIE_MDFE";

                /// <sinopse>Prazo para cancelar o MDF-e após a autorização (em horas) </sinopse>
                public static string PRAZO_CANCELAMENTO_MDFE = "PRAZO_CANCELAMENTO_MDFE";

                /// <summary>
                /// Pasta que as NF-e fará a geração do arquivo XML
                /// </summary>
                public static string PASTA_ARQUIVOS_XML_MDFE = "PASTA_ARQUIVOS_XML_MDF-E";

                /// <sinopse>Busca o código de encargos da filial</sinopse>
                public static string ENCARGO_AJUSTE_CONTAS_RECEBER = "ENCARGO_AJUSTE_CONTAS_RECEBER";

                /// <sinopse>Busca o código de desconto da filial</sinopse>
                public static string DESCONTO_AJUSTE_CONTAS_RECEBER = "DESCONTO_AJUSTE_CONTAS_RECEBER";

                /// <sinopse>Imprime as referências do produto em uma  NFC-e </sinopse>
                public static string EMISSAO_NFCE_REFERENCIA_PRODUTO = "EMISSAO_NFCE_REFERENCIA_PRODUTO";

                /// <summary>
                /// The key is spelled MFDE, while SERIE_MDFE and PRAZO_CANCELAMENTO_MDFE use MDFE.
                /// A lookup built with the MDFE spelling names a different key.
                /// </summary>
                public static string GERAR_MFDE_DENTRO_MUNICIPIO_FILIAL = "GERAR_MFDE_DENTRO_MUNICIPIO_FILIAL";

                /// <sinopse>Permite trocar dados da transportadora da nota quando esta está enviada a SEFAZ.</sinopse>
                public static string PERMITE_TROCAR_TRANSPORTADORA_NF_ENVIADA_SEFAZ = "PERMITE_TROCAR_TRANSPORTADORA_NF_ENVIADA_SEFAZ";

                /// <sinopse>Trata exigência do centro de custo na tela de Conferência de Saídas </sinopse>
                public static string TRATAR_CENTRO_CUSTO_CONFERENCIA_SAIDA = "TRATAR_CENTRO_CUSTO_CONFERENCIA_SAIDA";

                /// <summary>
                /// The key keeps the spelling ABRRIR as written. A lookup spelled with ABRIR names
                /// a different key.
                /// </summary>
                public static string PERMITIR_GERAR_NF_SEM_ABRRIR_JANELA_COMPLEMENTO_NF = "PERMITIR_GERAR_NF_SEM_ABRRIR_JANELA_COMPLEMENTO_NF";

                public static string CAIXA_FAT_AUT_CHECKOUT_MOVEL = "CAIXA_FAT_AUT_CHECKOUT_MOVEL";

                /// <sinopse>Gera confirmação com observação na emissão das NF-e </sinopse>
                public static string UTILIZA_CONFIRMACAO_CR_EMISSAO_NF_POR_FILIAL = "UTILIZA_CONFIRMACAO_CR_EMISSAO_NF_POR_FILIAL";
                /// <summary>
                /// Caminho fixo para uso da impressora em que os comprovantes  NFe e boletos serão impressos  automaticamente depois de integrados.
                /// </summary>
                public static string BOLETO_INTEGRADO_IMPRESSORA_AUTOMATICA = "BOLETO_INTEGRADO_IMPRESSORA_AUTOMATICA";
                /// <summary>
                /// Imprime a NF após confirmação ou não Imprime o Pedido de venda automaticamente a partir do momento que o boleto é integrado
                /// </summary>
                public static string BOLETO_INTEGRADO_IMPRIMIR_NF_PEDIDO = "BOLETO_INTEGRADO_IMPRIMIR_NF_PEDIDO";
            }
            #endregion

            #region class InformacoesAdicionaisGeral
            /// <summary>
            /// General-scope billing key. Its string differs from NUMNFENT in Filial, even though
            /// both describe the unformatted incoming invoice number, so they are separate keys.
            /// </summary>
            public static class Geral
            {
                /// <sinopse>
                /// Número atual Nota Fiscal de Entrada sem formatação.
                /// </sinopse>
                public static string NUM_NF_ENTRADA_SEM_FORMATACAO = "NUM_NF_ENTRADA_SEM_FORMATACAO";
            }
            #endregion

        }
    }
}
