#nullable disable // Disable null warnings

using System;
using System.Collections.Immutable;

namespace Enterprise.UseCases.ETL.Contratos;

public record CadastrarProdutoETLInput
{
    /// <summary>
    /// Identificador unico do produto no nosso modelo original, deve estar preenchido
    /// </summary>
    public string IdentificadorProdutoOrigem { get; set; }
    /// <summary>
    /// Codigo do produto, se determinado e ja existirem um produto com este codigo o mesmo
    /// sera alterado, caso contrario sera criado
    /// </summary>
    public string CodigoProduto { get; set; }
    /// <summary>
    /// Classe do produto para agrupamentos na interface
    /// </summary>
    public string ClasseProduto { get; set; }
    /// <summary>
    /// Descricao curta do produto, conhecida popularmente como NOME do produto
    /// </summary>
    public string DescricaoCurta { get; set; }
    /// <summary>
    /// Descricao longa do produto
    /// </summary>
    public string DescricaoLonga { get; set; }
    /// <summary>
    /// Codigo do produto no fabricante
    /// </summary>
    public string CodigoProdutoNoFabricante { get; set; }
    /// <summary>
    /// Referencia do produto, pode ser EAN, DUN-14 ou outro codigo
    /// </summary>
    public string Referencia { get; set; }
    /// <summary>
    /// OID do fornecedor
    /// </summary>
    public int? OidFornecedor { get; set; }
    /// <summary>
    /// Modelo ou marca do produto
    /// </summary>
    public string Modelo { get; set; }
    /// <summary>
    /// Tipo do produto
    /// </summary>
    public string Tipo { get; set; }
    /// <summary>
    /// Serie do produto
    /// </summary>
    public string Serie { get; set; }
    /// <summary>
    /// OID (identificador unico numerico) da disponibilidade do produwto
    /// </summary>
    public int? OidDisponibilidade { get; set; }
    /// <summary>
    /// Bloqueia este produto para aparecer na loja do ECommerce
    /// </summary>
    public bool? BloqueiaCadastroECommerce { get; set; }
    /// <summary>
    /// Unidade de medida 1 do produto, como por exemplo UN, CX, FD ou PC
    /// </summary>
    public string Unidade1 { get; set; }
    /// <summary>
    /// Unidade de medida 2 do produto, este campo eh secundario e serve como escape caso a unidade1 nao seja suficiente
    /// </summary>
    public string Unidade2 { get; set; }
    /// <summary>
    /// Unidade de medida 3 do produto, este campo eh secundario e serve como escape caso a unidade1 nao seja suficiente
    /// </summary>
    public string Unidade3 { get; set; }
    /// <summary>
    /// Fator de conversao entre a unidade de medida 1 e a unidade de medida 2 (geralmente 1)
    /// </summary>
    public decimal? FatorConversao { get; set; }
    /// <summary>
    /// Fator de conversao entre a unidade de medida 1 e a unidade de medida 3
    /// </summary>
    public decimal? FatorConversao3 { get; set; }
    /// <summary>
    /// Preco de venda do produto
    /// </summary>
    public decimal? PrecoVenda { get; set; }
    /// <summary>
    /// Data do cadastro do prdouto, como parametro de entrada deve ser um DATETIME obtido na origem
    /// </summary>
    public DateTime? DataCadastro { get; set; }
    /// <summary>
    /// Unidade de medida preferencial para o compra do produto
    /// </summary>
    public string UnidadePreferencialCompra { get; set; }
    /// <summary>
    /// Peso unitario do produto
    /// </summary>
    public decimal? PesoUnitario { get; set; }
    /// <summary>
    /// Peso bruto do produto
    /// </summary>
    public decimal? PesoBruto { get; set; }
    /// <summary>
    /// Margem de lucro do produto
    /// </summary>
    public decimal? MargemLucro { get; set; }
    /// <summary>
    /// Margem minima para venda de varejo do produto
    /// </summary>
    public decimal? VendaMinima { get; set; }
    /// <summary>
    /// Codigo da mensagem de alerta a ser enviada quando do lancamento do produto em ordens de venda e outros documentos
    /// </summary>
    public string CodigoMensagem { get; set; }
    /// <summary>
    /// Codigo da classificacao fiscal federal, como por exemplo do IPI e NCM
    /// </summary>
    public string CodigoClassificacaoFiscal { get; set; }
    /// <summary>
    /// Percentual da base do produto para calculo do ICMS normal
    /// </summary>
    public decimal? PercentualBaseICMS { get; set; }
    /// <summary>
    /// Alíquota do PIS conforme legislacao federal
    /// </summary>
    public decimal? AliquotaPis { get; set; }
    /// <summary>
    /// Alíquota do COFINS conforme legislacao federal
    /// </summary>
    public decimal? AliquotaCofins { get; set; }
    /// <summary>
    /// Origem do produto conforme tabela da RECEITA FEDERAL
    /// </summary>
    public string Origem { get; set; }
    /// <summary>
    /// Codigo CEST conforme tabela da RECEITA FEDERAL
    /// </summary>
    public string CodigoCEST { get; set; }
    /// <summary>
    /// Codigo do beneficio fiscal SEFAZ
    /// </summary>
    public string CodigoBeneficioFiscal { get; set; }
    /// <summary>
    /// Codigo do comprador responsavel pela mercadoria na empresa
    /// </summary>
    public string CodigoComprador { get; set; }
    /// <summary>
    /// Status do produto
    /// </summary>
    public string Status { get; set; }
    /// <summary>
    /// Status secundario do produto
    /// </summary>
    public string Status2 { get; set; }
    /// <summary>
    /// Status terciario do produto
    /// </summary>
    public string Status3 { get; set; }
    /// <summary>
    /// Status quaternario do produto
    /// </summary>
    public string Status4 { get; set; }
    /// <summary>
    /// Status quinternario do produto
    /// </summary>
    public string Status5 { get; set; }
    /// <summary>
    /// Codigo da filial para retirada preferencia no balcao do produto
    /// Note que o codigo deve ser valido, so serao aceitos codigos previamente cadastrados no sistema
    /// </summary>
    public string CodigoFilialRetiradaPreferencial { get; set; }
    /// <summary>
    /// Codigo da filial para retirada default do produto
    /// Note que o codigo deve ser valido, so serao aceitos codigos previamente cadastrados no sistema
    /// </summary>
    public string CodigoFilialRetiraDefault { get; set; }
    /// <summary>
    /// Determina como o produto eh entregue, V=Veiculo, M=Motoboy, C=Correios
    /// </summary>
    public string TipoEntrega { get; set; }
    /// <summary>
    /// Determina se eh necessario digitar a quantidade de itens do produto na caixa
    /// </summary>
    public int? DigitarQuantidadeItensNoCaixa { get; set; }
    /// <summary>
    /// Determina o tipo de etiqueta, 1=PET, 2=GRANDE, 3=PEQUENA
    /// </summary>
    public int? TipoEtiqueta { get; set; }
    /// <summary>
    /// Determina se eh possivel vender um produto sem quantidade disponivel, por exemplo por encomenda
    /// </summary>
    public bool? VendaSemQuantidadeDisponivel { get; set; }
    /// <summary>
    /// Determina se eh obrigatorio conferir o produto ao efetuar frente de caixa
    /// </summary>
    public bool? ConfereProduto { get; set; }
    /// <summary>
    /// Texto tecnico do produto, ex dados para instalacao e detalhes do fabricante
    /// </summary>
    public string TextoTecnico { get; set; }
    /// <summary>
    /// Determina se o produto pode ou nao ser vendido no site
    /// Se for passado null o parametro Status determinara a situacao
    /// </summary>
    public bool? VendidoNoSite { get; set; }
    /// <summary>
    /// Determina o metodo de calculo de frete para este produto, pode ser 0=PESO, 1=DIMENSAO
    /// </summary>
    public int MetodoCalculoFrete { get; set; }
    /// <summary>
    /// Lista de OIDs dos produtos a serem buscados
    /// </summary>
    public ImmutableList<int> ListaOids { get; set; }
    /// <summary>
    /// Determina o codigo do usuario que esta executando a operacao
    /// </summary>
    public int? UsuarioOid { get; set; }
};
