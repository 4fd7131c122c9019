/*
 * Defines the NucleoComum key groups inside the partial Parametros class, split by scope into the
 * nested static classes Geral, Filial, Usuario and Fornecedor. Each member is public static string
 * text reached as Parametros.NucleoComum.<Group>.NAME. In most fields the text equals the field
 * name, but Filial has pairs of fields that share one key string. One Geral member is a
 * compile-time constant instead of a field.
 */
namespace Enterprise.Utils
{
    public partial class Parametros
    {

        /// <summary>
        /// Declared static but not partial, so unlike NucleoComercial, all of its groups must stay
        /// in this one declaration.
        /// </summary>
        public static class NucleoComum
        {

            /// <summary>
            /// The first six entries precede an alphabetical run that starts at
            /// BLOQUEAR_CNPJ_CPF_IE_INVALIDOS.
            /// </summary>
            public static class Geral
            {
                /// <summary>
                /// The only const among all these keys. Its text is copied into calling assemblies
                /// at build time, so a change reaches them only after they are rebuilt. Unlike the
                /// static fields, it can serve as a switch case label or an attribute argument.
                /// </summary>
                public const string GERAR_OID_METODO_REAPROVEITAMENTO = "GERAR_OID_METODO_REAPROVEITAMENTO";
                public static string LGPD_MINIMO_ANOS_PARA_ANONIMIZACAO_CLIENTE = "LGPD_MINIMO_ANOS_PARA_ANONIMIZACAO_CLIENTE";
                public static string ENDERECO_API_MUDLLREST = "ENDERECO_API_MUDLLREST";
                public static string EMPRESA_PADRAO_CUSTO_MEDIO_ONLINE = "EMPRESA_PADRAO_CUSTO_MEDIO_ONLINE";
                public static string MOEDA1 = "MOEDA1";
                public static string MOEDA2 = "MOEDA2";
                public static string BLOQUEAR_CNPJ_CPF_IE_INVALIDOS = "BLOQUEAR_CNPJ_CPF_IE_INVALIDOS";
                public static string DADO_ADICIONAL_CLIENTE_CREA = "DADO_ADICIONAL_CLIENTE_CREA";
                public static string DIRETORIO_INSTALADO_PYTHON_GERAR_XLSX = "DIRETORIO_INSTALADO_PYTHON_GERAR_XLSX";
                public static string ESPECIFICACAO_BV = "ESPECIFICACAO_BV";
                public static string EXCLUIR_SESSAO_USO_DIA_ANTERIOR = "EXCLUIR_SESSAO_USO_DIA_ANTERIOR";
                public static string EXIBIR_NOME_EMPRESA = "EXIBIR_NOME_EMPRESA";
                public static string FORMATO_ITEM_EXTERNO_TEXTO = "FORMATO_ITEM_EXTERNO_TEXTO";
                public static string GERAR_CODIGO_PESSOA = "GERAR_CODIGO_PESSOA";
                public static string MONTA_LISTA_FILIAIS_AUTORIZADAS_USUARIO_INDEPENDENTE_EMRPESA = "MONTA_LISTA_FILIAIS_AUTORIZADAS_USUARIO_INDEPENDENTE_EMRPESA";
                public static string OBTER_NUMEROPEDIDO_ATRAVES_DA_SEQUENCE = "OBTER_NUMEROPEDIDO_ATRAVES_DA_SEQUENCE";
                public static string PERMISSAOGRUPOACESSO = "PERMISSAOGRUPOACESSO";
                public static string SOMENTE_ADMIN_SISTEMA_PODE_ACESSAR_PARAM_GERAIS = "SOMENTE_ADMIN_SISTEMA_PODE_ACESSAR_PARAM_GERAIS";
                public static string TAMANHO_CODIGO_FILIAL = "TAMANHO_CODIGO_FILIAL";
            }

            /// <summary>
            /// This group holds the pairs of fields that share one key string, so either name in a
            /// pair reaches the same parameter.
            /// </summary>
            public static class Filial
            {
                /// <summary>
                /// Its text is OBTER_ENDERECO_AUTOMATICAMENTE_PELO_CEP, not its own name, so it and
                /// the field of that name below resolve to the same key. Editing only one of the
                /// two strings would split them.
                /// </summary>
                public static string OBTER_ENDERECO_PELO_CEP = "OBTER_ENDERECO_AUTOMATICAMENTE_PELO_CEP";
                public static string VERSAO_SISTEMA_UTILIZADA = "VERSAO_SISTEMA_UTILIZADA";
                /// <summary>
                /// Both CALENDARIO_CORRENTE and CALENDARIOCORRENTE hold the run-together
                /// CALENDARIOCORRENTE, so the underscored name is an alias for the same key.
                /// </summary>
                public static string CALENDARIO_CORRENTE = "CALENDARIOCORRENTE";
                public static string CALENDARIOCORRENTE = "CALENDARIOCORRENTE";
                public static string DESABILITAR_SISTEMA_DE_USUARIOS_TRADEWIN = "DESABILITAR_SISTEMA_DE_USUARIOS_TRADEWIN";
                public static string DIRETORIO_LOGOTIPO = "DIRETORIO_LOGOTIPO";
                public static string EMAIL_ORC_SERVIDOR_SMTP = "EMAIL_ORC_SERVIDOR_SMTP";
                public static string EXIGE_TRANSPORTADORA_PLACA_ENTRADA = "EXIGE_TRANSPORTADORA_PLACA_ENTRADA";
                public static string FILIAL_TAXA_ISS = "FILIAL_TAXA_ISS";
                public static string FUSO_HORARIO = "FUSO_HORARIO";
                public static string FUSO_HORARIO_UTC = "FUSO_HORARIO_UTC";
                public static string ICMS_FRETE_ICMS_PRODUTO = "ICMS_FRETE_ICMS_PRODUTO";
                public static string INCLUIR_DDD_DO_ENDERECO_NO_TELEFONE = "INCLUIR_DDD_DO_ENDERECO_NO_TELEFONE";
                public static string ISS_TRABALHO_INTERNO = "ISS_TRABALHO_INTERNO";
                /// <summary>
                /// Holds the same string as OBTER_ENDERECO_PELO_CEP, but as a separate static
                /// field, so reassigning one at run time leaves the other unchanged.
                /// </summary>
                public static string OBTER_ENDERECO_AUTOMATICAMENTE_PELO_CEP = "OBTER_ENDERECO_AUTOMATICAMENTE_PELO_CEP";
                public static string PASTA_ARQUIVOS_NFCE = "PASTA_ARQUIVOS_NFCE";
                public static string PORTA_COMUNICACAO_ENVIO_EMAIL = "PORTA_COMUNICACAO_ENVIO_EMAIL";
                public static string TRIBUTACAO_ESPECIAL_DE_ISS = "TRIBUTACAO_ESPECIAL_DE_ISS";
                public static string UTILIZA_SERVICO_MENSAGERIA = "UTILIZA_SERVICO_MENSAGERIA";
                public static string UTILIZAR_CONFIGURACAO_IMPRESSORA_USUARIO_NOTA_FISCAL_CONTINGENCIA = "UTILIZAR_CONFIGURACAO_IMPRESSORA_USUARIO_NOTA_FISCAL_CONTINGENCIA";
                public static string WEBSERVICE_URL_API_ENTERPRISE = "WEBSERVICE_URL_API_ENTERPRISE";
            }

            /// <summary>
            /// Keys here are not in alphabetical order, and entries such as NMINIMOCARACTERSENHA
            /// keep their run-together spelling in the key text.
            /// </summary>
            public static class Usuario
            {
                public static string ABRIR_FILTRO_ATALHO = "ABRIR_FILTRO_ATALHO";
                public static string DIRETORIO_RELATORIOS_CRYSTAL_REPORTS = "DIRETORIO_RELATORIOS_CRYSTAL_REPORTS";
                public static string ABRIR_CONTABILIZACAO = "ABRIR_CONTABILIZACAO";
                public static string NMINIMOCARACTERSENHA = "NMINIMOCARACTERSENHA";
                public static string DATAULTIMAALTERACAOSENHA = "DATAULTIMAALTERACAOSENHA";
                public static string NDIASTROCASENHA = "NDIASTROCASENHA";
                public static string TPO_POR_CODIGO_REDUZIDO = "TPO_POR_CODIGO_REDUZIDO";
                public static string DIRETORIO_MUREL = "DIRETORIO_MUREL";
                public static string MOSTRAR_QUALIF_IQF_LISTA_FORNECEDOR = "MOSTRAR_QUALIF_IQF_LISTA_FORNECEDOR";
                public static string SISTUSUA_UTILIZADO = "SISTUSUA_UTILIZADO";
                public static string LEMBRAR_TAMANHO_TELA = "LEMBRAR_TAMANHO_TELA";
                /// <summary>
                /// Both the name and the text contain accented letters. C# allows them in
                /// identifiers, and the key therefore differs from an unaccented spelling.
                /// </summary>
                public static string PERMITE_ACEITAR_DIVERGÊNCIA_CONFERÊNCIA_ENTRADAS = "PERMITE_ACEITAR_DIVERGÊNCIA_CONFERÊNCIA_ENTRADAS";
                public static string VISUALIZA_IMAGEM_PRODUTO = "VISUALIZA_IMAGEM_PRODUTO";
                public static string LIBERAR_FUNCIONALIDADES_RELATORIOS_PARA_GERENTES = "LIBERAR_FUNCIONALIDADES_RELATORIOS_PARA_GERENTES";
                public static string MARGEM_DIAS_PESQUISA_RELATORIO_GERENTES = "MARGEM_DIAS_PESQUISA_RELATORIO_GERENTES";
                /// <summary>
                /// Also accented in both name and text, unlike the keys around it.
                /// </summary>
                public static string BLOQUEAR_IMPRESSÃO_COMPROVANTE_RECEBIMENTO = "BLOQUEAR_IMPRESSÃO_COMPROVANTE_RECEBIMENTO";
                public static string ENDERECO_ELETRONICO_PARA_ENVIO_ARQUIVOS = "ENDERECO_ELETRONICO_PARA_ENVIO_ARQUIVOS";
                public static string USUARIO_COM_PRIVILEGIOS_DE_ADMINISTRADOR = "USUARIO_COM_PRIVILEGIOS_DE_ADMINISTRADOR";
                public static string PERMITE_EDITAR_DADOS_BASICOS_DO_CLIENTE = "PERMITE_EDITAR_DADOS_BASICOS_DO_CLIENTE";
                public static string PERMITE_ATIVAR_DESATIVAR_LOG = "PERMITE_ATIVAR_DESATIVAR_LOG";
                public static string DIRETORIO_GERAR_CSV_CONVERTER_XLSX = "DIRETORIO_GERAR_CSV_CONVERTER_XLSX";
            }

            /// <summary>
            /// Alphabetical after FORMADEPAGAMENTO_FORNECEDOR. The BV keys here are separate from
            /// ESPECIFICACAO_BV in Geral.
            /// </summary>
            public static class Fornecedor
            {
                public static string FORMADEPAGAMENTO_FORNECEDOR = "FORMADEPAGAMENTO_FORNECEDOR";
                public static string BANCO_BRASIL_RETEM_ISS_FORNECEDOR_OUTROS_MUNICIPIOS = "BANCO_BRASIL_RETEM_ISS_FORNECEDOR_OUTROS_MUNICIPIOS";
                public static string BV_DESCONTO_FORNECEDOR = "BV_DESCONTO_FORNECEDOR";
                public static string DIAS_PARA_GERAR_BV = "DIAS_PARA_GERAR_BV";
                public static string IPI_PRECO_BRUTO = "IPI_PRECO_BRUTO";
                public static string OPTANTE_SIMPLES = "OPTANTE_SIMPLES";
                public static string PERCENTUAL_BV = "PERCENTUAL_BV";
                public static string RETENCAO_IMPOSTO_USAR_ALIQUOTA_MIDIA = "RETENCAO_IMPOSTO_USAR_ALIQUOTA_MIDIA";
                public static string TRATAR_BV_POR_REPRESENTANTE = "TRATAR_BV_POR_REPRESENTANTE";
            }
        }
    }
}
