/*
 * Serves a fixed catalogue of ETL input contracts for people, addresses, products, product
 * classes, fiscal and sales stock with their items, and open payables and receivables. Each
 * contract gives an id, a field list with types, required flags, maximum lengths and defaults,
 * tags, an OID count and the HTTP endpoint that receives it. Every contract is built once by a
 * private generator when the class is first used and kept in a static readonly field, and each
 * public Executar method only returns that stored instance. The generators build fields through
 * _Campo, which supplies a default maximum length for strings, and endpoints through _Endpoint,
 * which fixes the method and body format. Nested item contracts have no endpoint of their own and
 * are reached from a parent field whose subContratoId equals their Id.
 */
namespace Enterprise.UseCases.ETL.Contratos;

using System.Collections.Generic;
using Enterprise.Utils;

/// <summary>
/// Holds no per-instance state, so every instance of this class hands out the same ten contract
/// objects through the static fields.
/// </summary>
public class ObterContratoEntradaETL : IObterContratoEntradaETL
{
    /// <summary>
    /// Static initializers run once, in textual order, before the class is first used. No generator
    /// reads another of these fields, so the order of the lines can change freely. Versao is read
    /// from ObterVersao._() only at this moment, so later changes to what that call returns do not
    /// reach these stored objects.
    /// </summary>
    private static readonly ContratoEntradaETLOutput ContratoPessoa = _GerarContratoPessoa();
    private static readonly ContratoEntradaETLOutput ContratoProduto = _GerarContratoProduto();
    /// <summary>
    /// This contract is exposed on its own through ExecutarEndereco, and it is also the
    /// sub-contract that Pessoa's enderecos field points to through the Id "PessoaEnderecoETL".
    /// </summary>
    private static readonly ContratoEntradaETLOutput ContratoEndereco = _GerarContratoEndereco();
    private static readonly ContratoEntradaETLOutput ContratoClasseDeProduto = _GerarContratoClasseDeProduto();
    private static readonly ContratoEntradaETLOutput ContratoEstoqueFiscal = _GerarContratoEstoqueFiscal();
    /// <summary>
    /// One of the item contracts, which are stored and exposed like the top-level ones even though
    /// they only describe entries nested inside a parent payload.
    /// </summary>
    private static readonly ContratoEntradaETLOutput ContratoEstoqueFiscalItem = _GerarContratoEstoqueFiscalItem();
    private static readonly ContratoEntradaETLOutput ContratoEstoqueVenda = _GerarContratoEstoqueVenda();
    private static readonly ContratoEntradaETLOutput ContratoEstoqueVendaItem = _GerarContratoEstoqueVendaItem();
    private static readonly ContratoEntradaETLOutput ContratoContaAPagar = _GerarContratoContaAPagar();
    private static readonly ContratoEntradaETLOutput ContratoContaAReceber = _GerarContratoContaAReceber();

    /// <summary>
    /// Every Executar method returns the cached instance and not a copy, so all callers get the
    /// same object, and anything one caller alters on it is seen by every later caller.
    /// </summary>
    public ContratoEntradaETLOutput ExecutarPessoa()
    {
        return ContratoPessoa;
    }

    public ContratoEntradaETLOutput ExecutarProduto()
    {
        return ContratoProduto;
    }

    /// <summary>
    /// The Endereco contract is built with a null Endpoint, so consumers reading Endpoint from this
    /// result get null.
    /// </summary>
    public ContratoEntradaETLOutput ExecutarEndereco()
    {
        return ContratoEndereco;
    }

    public ContratoEntradaETLOutput ExecutarClasseDeProduto()
    {
        return ContratoClasseDeProduto;
    }

    public ContratoEntradaETLOutput ExecutarEstoqueFiscal()
    {
        return ContratoEstoqueFiscal;
    }

    /// <summary>
    /// Like the other item contracts, this one is built with a null Endpoint because its entries
    /// travel inside the EstoqueFiscal payload's produtos array.
    /// </summary>
    public ContratoEntradaETLOutput ExecutarEstoqueFiscalItem()
    {
        return ContratoEstoqueFiscalItem;
    }

    public ContratoEntradaETLOutput ExecutarEstoqueVenda()
    {
        return ContratoEstoqueVenda;
    }

    /// <summary>
    /// Built with a null Endpoint, since its entries travel inside the EstoqueVenda payload's itens
    /// array.
    /// </summary>
    public ContratoEntradaETLOutput ExecutarEstoqueVendaItem()
    {
        return ContratoEstoqueVendaItem;
    }

    /// <summary>
    /// The payables contract declares zero OIDs and lists no listaOids field.
    /// </summary>
    public ContratoEntradaETLOutput ExecutarContaAPagar()
    {
        return ContratoContaAPagar;
    }

    /// <summary>
    /// Mirrors ExecutarContaAPagar: zero OIDs and no listaOids field.
    /// </summary>
    public ContratoEntradaETLOutput ExecutarContaAReceber()
    {
        return ContratoContaAReceber;
    }

    /// <summary>
    /// QuantidadeOidsNecessarios = 8 holds only the fixed part, and the actual size of listaOids
    /// grows with the input as the description states. Take a PJ with classifications {3, 3, 7} and
    /// two addresses, one with one category and one with none. That gives 8 + 1 (PJ) + 2 (distinct
    /// classifications, the repeated 3 counts once) + (3 + 1) + (3 + 0) = 18 OIDs.
    /// </summary>
    private static ContratoEntradaETLOutput _GerarContratoPessoa()
    {
        // The string fields with no tamanhoMaximo (tipoPessoa, inscricaoEstadual,
        // inscricaoSuframa, telefone, celular, email) get a maximum of 255 from _Campo, while the
        // fields sized explicitly get 254. contribuinte passes false as its fifth positional
        // argument, which _Campo takes as valorPadrao.
        var contratoEntrada = new ContratoEntradaETLOutput
        {
            Id = "CadastrarPessoaETLInput",
            Nome = "Pessoa",
            Descricao = "Cadastro de pessoas físicas e jurídicas. Consome 8 OIDs fixos do campo listaOids (1 Pessoa, 4 Aditivos e 3 Comunicações), mais 1 OID se TipoPessoa = PJ, mais 1 OID por classificação distinta e mais os OIDs consumidos por cada endereço do subcontrato Endereco.",
            Versao = ObterVersao._(),
            QuantidadeOidsNecessarios = 8,
            Campos = new List<CampoContratoETLOutput>
            {
                _Campo("codigo", "string", true, "Código da pessoa.", tamanhoMaximo: 254),
                _Campo("nome", "string", true, "Nome da pessoa física ou nome fantasia.", tamanhoMaximo: 254),
                _Campo("razaoSocial", "string", false, "Razão social (obrigatória para pessoa jurídica).", tamanhoMaximo: 254),
                _Campo("cpfCnpj", "string", false, "CPF ou CNPJ.", tamanhoMaximo: 254),
                _Campo("tipoPessoa", "string", true, "Tipo de pessoa. Valores aceitos: PF ou PJ."),
                _Campo("inscricaoEstadual", "string", false, "Inscrição estadual."),
                _Campo("inscricaoSuframa", "string", false, "Inscrição SUFRAMA."),
                _Campo("contribuinte", "boolean", false, "Indica se é contribuinte.", false),
                _Campo("dataNascimento", "datetime", false, "Data de nascimento."),
                _Campo("oidEndereComercial", "int", false, "Oid do endereço comercial."),
                _Campo("telefone", "string", false, "Telefone principal."),
                _Campo("celular", "string", false, "Celular."),
                _Campo("email", "string", false, "E-mail principal."),
                _Campo("usuarioOid", "int", true, "Oid do usuário responsável pela integração."),
                _Campo("listaOids", "array<int>", true, "Lista de OIDs únicos consumidos uma única vez e na ordem de criação do caso de uso. Quantidade total = 8 OIDs fixos + 1 se TipoPessoa = PJ + quantidade de classificações distintas + soma dos OIDs consumidos por cada endereço do subcontrato Endereco."),
                _Campo("classificacoes", "array<int>", false, "Lista de classificações de pessoa. Cada classificação distinta consome 1 OID adicional."),
                _Campo("enderecos", "array", true, "Lista de endereços associados. Deve conter ao menos um endereço comercial. Cada endereço consome a quantidade de OIDs descrita no subcontrato Endereco.", subContratoId: "PessoaEnderecoETL")
            },
            Tags = new List<string> { "pessoa", "cliente", "fornecedor" },
            Origem = "API Enterprise",
            Endpoint = _Endpoint("/api/etl/pessoa")
        };

        return contratoEntrada;
    }

    /// <summary>
    /// The product contract reserves a single fixed OID, for the LogOperacao record, and nothing in
    /// it scales with the input. codigoProduto is capped at 5, while its description says codes
    /// longer than 5 positions or starting with "T" are replaced with a generated code.
    /// classeProduto's limit of 14 equals the classificacao limit in the ClasseDeProduto contract.
    /// textoTecnico has no explicit length, so it gets 255. confereProduto and vendidoNoSite
    /// default to false, but bloqueiaCadastroECommerce is required and has no default.
    /// </summary>
    private static ContratoEntradaETLOutput _GerarContratoProduto()
    {
        var contratoEntrada = new ContratoEntradaETLOutput
        {
            Id = "CadastrarProdutoETLInput",
            Nome = "Produto",
            Descricao = "Cadastro de produtos. Consome 1 OID fixo do campo listaOids para o registro de LogOperacao gerado pelo caso de uso.",
            Versao = ObterVersao._(),
            QuantidadeOidsNecessarios = 1,
            Campos = new List<CampoContratoETLOutput>
            {
                _Campo("usuarioOid", "int", true, "Oid do usuário responsável pela integração."),
                _Campo("listaOids", "array<int>", true, "Lista de OIDs únicos consumidos uma única vez e na ordem de criação do caso de uso. Quantidade total = 1 OID fixo para o LogOperacao."),
                _Campo("identificadorProdutoOrigem", "string", true, "Identificador do produto no ERP origem.", tamanhoMaximo: 254),
                _Campo("codigoProduto", "string", false, "Código do produto. Mantido quando possui até 5 posições e não inicia com \"T\"; nos demais casos é gerado automaticamente.", tamanhoMaximo: 5),
                _Campo("classeProduto", "string", true, "Classe do produto.", tamanhoMaximo: 14),
                _Campo("descricaoCurta", "string", true, "Descrição curta do produto.", tamanhoMaximo: 35),
                _Campo("descricaoLonga", "string", true, "Descrição longa do produto.", tamanhoMaximo: 100),
                _Campo("codigoProdutoNoFabricante", "string", true, "Código do produto no fabricante.", tamanhoMaximo: 60),
                _Campo("referencia", "string", false, "Referência do produto (pode ser obrigatória por parâmetro).", tamanhoMaximo: 17),
                _Campo("oidFornecedor", "int", true, "Oid do fornecedor."),
                _Campo("modelo", "string", true, "Modelo do produto.", tamanhoMaximo: 254),
                _Campo("tipo", "string", false, "Tipo do produto.", tamanhoMaximo: 254),
                _Campo("serie", "string", false, "Série do produto.", tamanhoMaximo: 10),
                _Campo("oidDisponibilidade", "int", true, "Oid da disponibilidade de compra."),
                _Campo("bloqueiaCadastroECommerce", "boolean", true, "Indica bloqueio de cadastro no e-commerce."),
                _Campo("unidade1", "string", true, "Unidade principal.", tamanhoMaximo: 3),
                _Campo("unidade2", "string", false, "Segunda unidade.", tamanhoMaximo: 3),
                _Campo("unidade3", "string", false, "Terceira unidade.", tamanhoMaximo: 3),
                _Campo("fatorConversao", "decimal", false, "Fator de conversão da Unidade2."),
                _Campo("fatorConversao3", "decimal", false, "Fator de conversão da Unidade3."),
                _Campo("precoVenda", "decimal", true, "Preço de venda."),
                _Campo("dataCadastro", "datetime", false, "Data de cadastro."),
                _Campo("unidadePreferencialCompra", "string", false, "Unidade preferencial de compra.", tamanhoMaximo: 3),
                _Campo("pesoUnitario", "decimal", true, "Peso unitário."),
                _Campo("pesoBruto", "decimal", true, "Peso bruto."),
                _Campo("margemLucro", "decimal", false, "Margem de lucro."),
                _Campo("vendaMinima", "decimal", false, "Venda mínima."),
                _Campo("codigoMensagem", "string", true, "Código da mensagem.", tamanhoMaximo: 2),
                _Campo("codigoClassificacaoFiscal", "string", true, "Código da classificação fiscal.", tamanhoMaximo: 4),
                _Campo("percentualBaseICMS", "decimal", false, "Percentual da base de ICMS."),
                _Campo("aliquotaPis", "decimal", false, "Alíquota de PIS."),
                _Campo("aliquotaCofins", "decimal", false, "Alíquota de COFINS."),
                _Campo("origem", "string", true, "Origem do produto.", tamanhoMaximo: 1),
                _Campo("codigoCEST", "string", false, "Código CEST.", tamanhoMaximo: 14),
                _Campo("codigoBeneficioFiscal", "string", false, "Código de benefício fiscal.", tamanhoMaximo: 10),
                _Campo("codigoComprador", "string", true, "Código do comprador.", tamanhoMaximo: 2),
                _Campo("status", "string", false, "Status 1.", tamanhoMaximo: 2),
                _Campo("status2", "string", false, "Status 2.", tamanhoMaximo: 2),
                _Campo("status3", "string", false, "Status 3.", tamanhoMaximo: 2),
                _Campo("status4", "string", false, "Status 4.", tamanhoMaximo: 2),
                _Campo("status5", "string", false, "Status 5.", tamanhoMaximo: 2),
                _Campo("codigoFilialRetiradaPreferencial", "string", false, "Código da filial de retirada preferencial.", tamanhoMaximo: 2),
                _Campo("codigoFilialRetiraDefault", "string", false, "Código da filial de retirada padrão.", tamanhoMaximo: 2),
                _Campo("tipoEntrega", "string", true, "Tipo(s) de entrega separados por vírgula (CA, EL, EO, FL, FO).", tamanhoMaximo: 15),
                _Campo("digitarQuantidadeItensNoCaixa", "int", false, "Digitação de quantidade de itens no caixa (0, 1 ou 2)."),
                _Campo("tipoEtiqueta", "int", true, "Tipo de etiqueta."),
                _Campo("vendaSemQuantidadeDisponivel", "boolean", false, "Permite venda sem quantidade disponível."),
                _Campo("confereProduto", "boolean", false, "Indica se confere produto.", false),
                _Campo("textoTecnico", "string", false, "Texto técnico do produto."),
                _Campo("vendidoNoSite", "boolean", false, "Indica se o produto é vendido no site.", false),
                _Campo("metodoCalculoFrete", "int", true, "Método de cálculo de frete.")
            },
            Tags = new List<string> { "produto", "estoque", "cadastro" },
            Origem = "API Enterprise",
            Endpoint = _Endpoint("/api/etl/produto")
        };

        return contratoEntrada;
    }

    /// <summary>
    /// Each address uses 3 fixed OIDs from the Pessoa listaOids plus one per distinct category, and
    /// QuantidadeOidsNecessarios = 3 records only the fixed part. Categories {5, 5, 9} add 2, for 5
    /// OIDs in all. An empty categoriasOids list, though the field is marked required, still uses
    /// the 3 fixed OIDs. The Id must stay equal to the subContratoId on Pessoa's enderecos field,
    /// or the link between the two contracts is lost. uf, latitude and longitude have no explicit
    /// length and get 255.
    /// </summary>
    private static ContratoEntradaETLOutput _GerarContratoEndereco()
    {
        var contratoEntrada = new ContratoEntradaETLOutput
        {
            Id = "PessoaEnderecoETL",
            Nome = "Endereco",
            Descricao = "Contrato de entrada para endereços vinculados ao cadastro de pessoa via ETL. Cada endereço consome 3 OIDs fixos da listaOids do contrato Pessoa (1 Endereco, 1 Aditivo de Latitude e 1 Aditivo de Longitude), mais 1 OID por categoria distinta informada em CategoriasOids.",
            Versao = ObterVersao._(),
            QuantidadeOidsNecessarios = 3,
            Campos = new List<CampoContratoETLOutput>
            {
                _Campo("cidadeOid", "int", true, "Oid da cidade."),
                _Campo("bairro", "string", false, "Bairro.", tamanhoMaximo: 254),
                _Campo("complemento", "string", false, "Complemento.", tamanhoMaximo: 254),
                _Campo("numero", "string", false, "Número.", tamanhoMaximo: 254),
                _Campo("cep", "string", false, "CEP.", tamanhoMaximo: 254),
                _Campo("rua", "string", false, "Rua.", tamanhoMaximo: 254),
                _Campo("referencia", "string", false, "Referência.", tamanhoMaximo: 254),
                _Campo("uf", "string", false, "UF."),
                _Campo("latitude", "string", false, "Latitude."),
                _Campo("longitude", "string", false, "Longitude."),
                _Campo("categoriasOids", "array<int>", true, "Categorias do endereço. Cada categoria distinta consome 1 OID adicional da listaOids do contrato Pessoa.")
            },
            Tags = new List<string> { "endereco", "pessoa" },
            Origem = "API Enterprise",
            Endpoint = null 
        };

        return contratoEntrada;
    }

    /// <summary>
    /// Needs no OIDs and has only two fields. The 14-character limit on classificacao matches
    /// classeProduto in the product contract, so a class code accepted here also fits that product
    /// field.
    /// </summary>
    private static ContratoEntradaETLOutput _GerarContratoClasseDeProduto()
    {
        var contratoEntrada = new ContratoEntradaETLOutput
        {
            Id = "CadastrarClasseDeProdutoETLInput",
            Nome = "ClasseDeProduto",
            Descricao = "Cadastro de classe de produto.",
            Versao = ObterVersao._(),
            QuantidadeOidsNecessarios = 0,
            Campos = new List<CampoContratoETLOutput>
            {
                _Campo("classificacao", "string", true, "Código da classe de produto.", tamanhoMaximo: 14),
                _Campo("descricaoClassificacao", "string", true, "Descrição da classe de produto.", tamanhoMaximo: 60)
            },
            Tags = new List<string> { "produto", "classe", "cadastro" },
            Origem = "API Enterprise",
            Endpoint = _Endpoint("/api/etl/classe-produto")
        };

        return contratoEntrada;
    }

    /// <summary>
    /// The produtos field links to the item contract through the Id
    /// "CadastrarEstoqueFiscalItemETLInput". The user, the branch and the reference year and month
    /// are given once on this parent for the whole list. The two-character codigoFilial limit is
    /// shared with every other contract that has a branch code.
    /// </summary>
    private static ContratoEntradaETLOutput _GerarContratoEstoqueFiscal()
    {
        var contratoEntrada = new ContratoEntradaETLOutput
        {
            Id = "CadastrarEstoqueFiscalETLInput",
            Nome = "EstoqueFiscal",
            Descricao = "Importacao do estoque fiscal por filial.",
            Versao = ObterVersao._(),
            QuantidadeOidsNecessarios = 1,
            Campos = new List<CampoContratoETLOutput>
            {
                _Campo("usuarioOid", "int", true, "Oid do usuario responsavel pela integracao."),
                _Campo("codigoFilial", "string", true, "Codigo da filial.", tamanhoMaximo: 2),
                _Campo("ano", "int", true, "Ano de referencia do estoque fiscal."),
                _Campo("mes", "int", true, "Mes de referencia do estoque fiscal."),
                _Campo("produtos", "array", true, "Lista de produtos do estoque fiscal.", subContratoId: "CadastrarEstoqueFiscalItemETLInput")
            },
            Tags = new List<string> { "estoque", "custo-medio", "filial" },
            Origem = "API Enterprise",
            Endpoint = _Endpoint("/api/etl/estoque-fiscal")
        };

        return contratoEntrada;
    }

    /// <summary>
    /// Carries only per-product values, with no user or branch fields of its own, and declares zero
    /// OIDs. codigoProduto's 5-character limit matches codigoProduto in the product contract.
    /// </summary>
    private static ContratoEntradaETLOutput _GerarContratoEstoqueFiscalItem()
    {
        var contratoEntrada = new ContratoEntradaETLOutput
        {
            Id = "CadastrarEstoqueFiscalItemETLInput",
            Nome = "EstoqueFiscalItem",
            Descricao = "Contrato de entrada para produtos do estoque fiscal.",
            Versao = ObterVersao._(),
            QuantidadeOidsNecessarios = 0,
            Campos = new List<CampoContratoETLOutput>
            {
                _Campo("codigoProduto", "string", true, "Codigo do produto.", tamanhoMaximo: 5),
                _Campo("quantidadeFiscal", "decimal", true, "Quantidade fiscal do produto."),
                _Campo("custoMedioUnitario", "decimal", true, "Custo medio unitario do produto.")
            },
            Tags = new List<string> { "estoque", "produto" },
            Origem = "API Enterprise",
            Endpoint = null
        };

        return contratoEntrada;
    }

    /// <summary>
    /// Declares 2 OIDs, and its itens field links to "CadastrarEstoqueVendaItemETLInput".
    /// tpoHierarquiaMascara has no explicit length, so _Campo gives it 255.
    /// </summary>
    private static ContratoEntradaETLOutput _GerarContratoEstoqueVenda()
    {
        var contratoEntrada = new ContratoEntradaETLOutput
        {
            Id = "CadastrarEstoqueVendaETLInput",
            Nome = "EstoqueVenda",
            Descricao = "Importacao do estoque de venda por filial.",
            Versao = ObterVersao._(),
            QuantidadeOidsNecessarios = 2,
            Campos = new List<CampoContratoETLOutput>
            {
                _Campo("usuarioOid", "int", true, "Oid do usuario responsavel pela integracao."),
                _Campo("tpoHierarquiaMascara", "string", true, "Tpo de outras entradas utilizado para gerar a nota gerencial de estoque inicial."),
                _Campo("codigoFilial", "string", true, "Codigo da filial.", tamanhoMaximo: 2),
                _Campo("itens", "array", true, "Lista de itens do estoque de venda.", subContratoId: "CadastrarEstoqueVendaItemETLInput")
            },
            Tags = new List<string> { "estoque", "venda", "filial" },
            Origem = "API Enterprise",
            Endpoint = _Endpoint("/api/etl/estoque-venda")
        };

        return contratoEntrada;
    }

    /// <summary>
    /// tipoEntrega repeats the product contract's 15-character limit and its list of
    /// comma-separated codes. fatorVendaMinima is required, while the minimum, maximum and
    /// minimum-purchase quantities and the last purchase price are optional and have no defaults.
    /// </summary>
    private static ContratoEntradaETLOutput _GerarContratoEstoqueVendaItem()
    {
        var contratoEntrada = new ContratoEntradaETLOutput
        {
            Id = "CadastrarEstoqueVendaItemETLInput",
            Nome = "EstoqueVendaItem",
            Descricao = "Contrato de entrada para itens do estoque de venda.",
            Versao = ObterVersao._(),
            QuantidadeOidsNecessarios = 0,
            Campos = new List<CampoContratoETLOutput>
            {
                _Campo("codigoProduto", "string", true, "Codigo do produto.", tamanhoMaximo: 5),
                _Campo("quantidade", "decimal", true, "Quantidade de entrada do produto."),
                _Campo("unidade", "string", true, "Unidade informada para movimentacao.", tamanhoMaximo: 3),
                _Campo("quantidadeEstoqueMinimo", "decimal", false, "Quantidade de estoque minimo."),
                _Campo("quantidadeEstoqueMaximo", "decimal", false, "Quantidade de estoque maximo."),
                _Campo("quantidadeMinimaCompra", "decimal", false, "Quantidade minima de compra."),
                _Campo("tipoEntrega", "string", true, "Tipo(s) de entrega separados por virgula (CA, EL, EO, FL, FO).", tamanhoMaximo: 15),
                _Campo("fatorVendaMinima", "decimal", true, "Fator de venda minima."),
                _Campo("precoUltimaCompraUnitario", "decimal", false, "Preco unitario da ultima compra.")
            },
            Tags = new List<string> { "estoque", "produto" },
            Origem = "API Enterprise",
            Endpoint = null
        };

        return contratoEntrada;
    }

    /// <summary>
    /// Its dates use the type "date" with a YYYY-MM-DD format, unlike the "datetime" fields of
    /// Pessoa and Produto. There are three required dates: emission, arrival and due.
    /// valorDocumento's description asks for a value above zero with at most 2 decimal places.
    /// tpoHierarquiaMascara gets 255 by default. There is no listaOids field, which fits
    /// QuantidadeOidsNecessarios = 0.
    /// </summary>
    private static ContratoEntradaETLOutput _GerarContratoContaAPagar()
    {
        var contratoEntrada = new ContratoEntradaETLOutput
        {
            Id = "CadastrarContaAPagarETLInput",
            Nome = "ContaAPagar",
            Descricao = "Importacao unitaria de conta a pagar em aberto.",
            Versao = ObterVersao._(),
            QuantidadeOidsNecessarios = 0,
            Campos = new List<CampoContratoETLOutput>
            {
                _Campo("usuarioOid", "int", true, "Oid do usuario responsavel pela integracao."),
                _Campo("fornecedorOid", "int", true, "Oid do fornecedor cadastrado no ERP."),
                _Campo("codigoFilial", "string", true, "Codigo da filial.", tamanhoMaximo: 2),
                _Campo("numeroDocumento", "string", true, "Numero do documento.", tamanhoMaximo: 254),
                _Campo("dataEmissao", "date", true, "Data de emissao no formato YYYY-MM-DD."),
                _Campo("dataChegada", "date", true, "Data de chegada no formato YYYY-MM-DD."),
                _Campo("dataVencimento", "date", true, "Data de vencimento no formato YYYY-MM-DD."),
                _Campo("valorDocumento", "decimal", true, "Valor do documento maior que zero, com ate 2 casas decimais."),
                _Campo("tpoHierarquiaMascara", "string", true, "Tpo de compras/entrada utilizado na conta a pagar."),
                _Campo("tipoDocumentoOid", "int", true, "Oid do tipo de documento do tipo compromisso."),
                _Campo("localPortadorOid", "int", true, "Oid do local portador. Deve ser banco ou caixa."),
                _Campo("historico", "string", false, "Historico do documento.", tamanhoMaximo: 254)
            },
            Tags = new List<string> { "financeiro", "conta-a-pagar", "migracao" },
            Origem = "API Enterprise",
            Endpoint = _Endpoint("/api/etl/conta-a-pagar")
        };

        return contratoEntrada;
    }


    /// <summary>
    /// Has the same shape as the payables contract, with clienteOid in place of fornecedorOid and
    /// no dataChegada, giving 11 fields against 12. tpoHierarquiaMascara describes a sales or
    /// outgoing type here, not a purchase one.
    /// </summary>
    private static ContratoEntradaETLOutput _GerarContratoContaAReceber()
    {
        var contratoEntrada = new ContratoEntradaETLOutput
        {
            Id = "CadastrarContaAReceberETLInput",
            Nome = "ContaAReceber",
            Descricao = "Importacao unitaria de conta a receber em aberto.",
            Versao = ObterVersao._(),
            QuantidadeOidsNecessarios = 0,
            Campos = new List<CampoContratoETLOutput>
            {
                _Campo("usuarioOid", "int", true, "Oid do usuario responsavel pela integracao."),
                _Campo("clienteOid", "int", true, "Oid do cliente cadastrado no ERP."),
                _Campo("codigoFilial", "string", true, "Codigo da filial.", tamanhoMaximo: 2),
                _Campo("numeroDocumento", "string", true, "Numero do documento.", tamanhoMaximo: 254),
                _Campo("dataEmissao", "date", true, "Data de emissao no formato YYYY-MM-DD."),
                _Campo("dataVencimento", "date", true, "Data de vencimento no formato YYYY-MM-DD."),
                _Campo("valorDocumento", "decimal", true, "Valor do documento maior que zero, com ate 2 casas decimais."),
                _Campo("tpoHierarquiaMascara", "string", true, "Tpo de vendas/saida utilizado na conta a receber."),
                _Campo("tipoDocumentoOid", "int", true, "Oid do tipo de documento do tipo compromisso."),
                _Campo("localPortadorOid", "int", true, "Oid do local portador. Deve ser banco ou caixa."),
                _Campo("historico", "string", false, "Historico do documento.", tamanhoMaximo: 254)
            },
            Tags = new List<string> { "financeiro", "conta-a-receber", "migracao" },
            Origem = "API Enterprise",
            Endpoint = _Endpoint("/api/etl/conta-a-receber")
        };

        return contratoEntrada;
    }

    /// <summary>
    /// Every endpoint built here is a POST with a JSON body and a null Envelope. Each call creates
    /// new empty Headers and Autenticacao dictionaries, so the top-level contracts never share a
    /// dictionary instance.
    /// </summary>
    private static EndpointContratoETLOutput _Endpoint(string url)
    {
        return new EndpointContratoETLOutput
        {
            Url = url,
            Metodo = "POST",
            Headers = new Dictionary<string, object>(),
            Autenticacao = new Dictionary<string, object>(),
            FormatoCorpo = "json",
            Envelope = null
        };
    }

    /// <summary>
    /// The first four parameters are always passed positionally. A fifth positional argument fills
    /// valorPadrao, which is how the boolean fields get a default of false. subContratoId and
    /// tamanhoMaximo are always passed by name in this class, so skipping valorPadrao leaves it
    /// null.
    /// </summary>
    private static CampoContratoETLOutput _Campo(
        string nome,
        string tipo,
        bool obrigatorio,
        string descricao,
        object? valorPadrao = null,
        string? subContratoId = null,
        int? tamanhoMaximo = null)
    {
        // An explicit tamanhoMaximo always wins. Without one, only a type exactly equal to
        // "string" gets 255, and all other types get null. For example, cpfCnpj with 254 keeps
        // 254, uf with none gets 255, and ano ("int") or listaOids ("array<int>") get null. The
        // comparison is exact and case-sensitive, so a type written "String" would also get null.
        return new CampoContratoETLOutput
        {
            Nome = nome,
            Tipo = tipo,
            Obrigatorio = obrigatorio,
            Descricao = descricao,
            ValorPadrao = valorPadrao,
            SubContratoId = subContratoId,
            TamanhoMaximo = tamanhoMaximo ?? (tipo == "string" ? 255 : null)
        };
    }
}
