/*
 * Holds a flat set of 57 values as a mutable record. Each value lives in a private field and is
 * exposed through a public property whose getter and setter read and write that field directly,
 * with no checks or conversions. Callers fill an instance by setting properties one at a time,
 * because no constructor is declared and only the compiler-provided ones exist. Being a record,
 * its equality, hash code, ToString and with-expression support are all generated from these
 * fields, so every field takes part in comparison.
 */
using System;

namespace Enterprise.UseCases.Produto.Contratos
{
    /// <summary>
    /// Two instances are equal when they have the same runtime type and every private field
    /// compares equal, with strings compared by value. Changing any property after an instance is
    /// stored in a hashed collection changes its hash code, so a lookup for it may no longer find
    /// it.
    /// </summary>
    public record ProdutoOutput
    {
        /// <summary>
        /// Reference-type fields start as null and stay null until set. Nothing here substitutes an
        /// empty string.
        /// </summary>
        private string codigoProduto;
        private string classeProduto;
        private string descricaoCurta;
        private string referencia;
        /// <summary>
        /// Nullable ints such as this one start as null, which lets a reader tell an unset value
        /// apart from an explicit 0.
        /// </summary>
        private int? oidFornecedor;
        private string modelo;
        private string tipo;
        private string serie;
        private int? oidDisponibilidade;
        private string unidade1;
        private string unidade2;
        private string unidade3;
        /// <summary>
        /// Non-nullable decimals start at 0m, so an unset value cannot be told apart from an
        /// explicit zero. For example, a freshly created instance reports FatorConversao as 0, not
        /// null.
        /// </summary>
        private decimal fatorConversao;
        private decimal fatorConversao3;
        private decimal precoVenda;
        /// <summary>
        /// This is null when unset. A DateTime keeps whatever Kind it was given, because the setter
        /// stores it unchanged.
        /// </summary>
        private DateTime? dataCadastro;
        private decimal pesoUnitario;
        private decimal? margemLucro;
        private string codigoMensagem;
        private string codigoClassificacaoFiscal;
        private decimal? percentualBaseICMS;
        private decimal? aliquotaPis;
        private decimal? aliquotaCofins;
        private string origem;
        private string codigoNCM;
        private string codigoComprador;
        private string status;
        private string status2;
        private string status3;
        private string status4;
        private string status5;
        /// <summary>
        /// Plain ints here and at DigitarQuantidadeItensNoCaixa and MetodoCalculoFrete default to 0
        /// and accept any int, including negatives. No range is enforced.
        /// </summary>
        private int tipoEtiqueta;
        /// <summary>
        /// bool? fields have three states: null when unset, then true or false. By contrast,
        /// Bloqueado can only be true or false and starts as false.
        /// </summary>
        private bool? vendaSemQuantidadeDisponivel;
        private bool? confereProduto;
        private bool bloqueado;
        private string digitoVerificador;
        private string descricaoLonga;
        private string codigoProdutoNoFabricante;
        private bool? bloqueiaCadastroECommerce;
        private bool? bloqueiaDevolucao;
        private string unidadePreferencialCompra;
        private decimal? pesoBruto;
        private decimal? vendaMinima;
        private string codigoCEST;
        private string codigoBeneficioFiscal;
        private string codigoFilialRetiradaPreferencial;
        private int? oidFilialRetiraDefault;
        private string tipoEntrega;
        private int digitarQuantidadeItensNoCaixa;
        private int? oidSistemaTintometrico;
        private string tipoComponenteTintometrico;
        private int? codigoComponenteTintometrico;
        private int? codigoEmbalagemTintometrico;
        private int? codigoColecaoTintometrico;
        private string textoTecnico;
        private bool? vendidoNoSite;
        private int metodoCalculoFrete;

        /// <summary>
        /// Every property from here to the end is a pass-through: the getter returns its backing
        /// field and the setter overwrites it, so assigning null to a string property stores null.
        /// The generated ToString lists these public properties by name.
        /// </summary>
        public string CodigoProduto { get => codigoProduto; set => codigoProduto = value; }
        public string ClasseProduto { get => classeProduto; set => classeProduto = value; }
        public string DescricaoCurta { get => descricaoCurta; set => descricaoCurta = value; }
        public string Referencia { get => referencia; set => referencia = value; }
        public int? OidFornecedor { get => oidFornecedor; set => oidFornecedor = value; }
        public string Modelo { get => modelo; set => modelo = value; }
        public string Tipo { get => tipo; set => tipo = value; }
        public string Serie { get => serie; set => serie = value; }
        public int? OidDisponibilidade { get => oidDisponibilidade; set => oidDisponibilidade = value; }
        public string Unidade1 { get => unidade1; set => unidade1 = value; }
        public string Unidade2 { get => unidade2; set => unidade2 = value; }
        public string Unidade3 { get => unidade3; set => unidade3 = value; }
        public decimal FatorConversao { get => fatorConversao; set => fatorConversao = value; }
        public decimal FatorConversao3 { get => fatorConversao3; set => fatorConversao3 = value; }
        public decimal PrecoVenda { get => precoVenda; set => precoVenda = value; }
        public DateTime? DataCadastro { get => dataCadastro; set => dataCadastro = value; }
        public decimal PesoUnitario { get => pesoUnitario; set => pesoUnitario = value; }
        public decimal? MargemLucro { get => margemLucro; set => margemLucro = value; }
        public string CodigoMensagem { get => codigoMensagem; set => codigoMensagem = value; }
        public string CodigoClassificacaoFiscal { get => codigoClassificacaoFiscal; set => codigoClassificacaoFiscal = value; }
        /// <summary>
        /// Nullable decimals keep null distinct from 0m. Values are stored at full decimal
        /// precision with no rounding or scale applied on assignment.
        /// </summary>
        public decimal? PercentualBaseICMS { get => percentualBaseICMS; set => percentualBaseICMS = value; }
        public decimal? AliquotaPis { get => aliquotaPis; set => aliquotaPis = value; }
        public decimal? AliquotaCofins { get => aliquotaCofins; set => aliquotaCofins = value; }
        public string Origem { get => origem; set => origem = value; }
        public string CodigoNCM { get => codigoNCM; set => codigoNCM = value; }
        public string CodigoComprador { get => codigoComprador; set => codigoComprador = value; }
        public string Status { get => status; set => status = value; }
        public string Status2 { get => status2; set => status2 = value; }
        public string Status3 { get => status3; set => status3 = value; }
        public string Status4 { get => status4; set => status4 = value; }
        public string Status5 { get => status5; set => status5 = value; }
        public int TipoEtiqueta { get => tipoEtiqueta; set => tipoEtiqueta = value; }
        public bool? VendaSemQuantidadeDisponivel { get => vendaSemQuantidadeDisponivel; set => vendaSemQuantidadeDisponivel = value; }
        public bool? ConfereProduto { get => confereProduto; set => confereProduto = value; }
        /// <summary>
        /// A fresh instance reads false here until set. Equality treats a default false and an
        /// assigned false as the same value.
        /// </summary>
        public bool Bloqueado { get => bloqueado; set => bloqueado = value; }
        public string DigitoVerificador { get => digitoVerificador; set => digitoVerificador = value; }
        public string DescricaoLonga { get => descricaoLonga; set => descricaoLonga = value; }
        public string CodigoProdutoNoFabricante { get => codigoProdutoNoFabricante; set => codigoProdutoNoFabricante = value; }
        public bool? BloqueiaCadastroECommerce { get => bloqueiaCadastroECommerce; set => bloqueiaCadastroECommerce = value; }
        public bool? BloqueiaDevolucao { get => bloqueiaDevolucao; set => bloqueiaDevolucao = value; }
        public string UnidadePreferencialCompra { get => unidadePreferencialCompra; set => unidadePreferencialCompra = value; }
        public decimal? PesoBruto { get => pesoBruto; set => pesoBruto = value; }
        public decimal? VendaMinima { get => vendaMinima; set => vendaMinima = value; }
        public string CodigoCEST { get => codigoCEST; set => codigoCEST = value; }
        public string CodigoBeneficioFiscal { get => codigoBeneficioFiscal; set => codigoBeneficioFiscal = value; }
        public string CodigoFilialRetiradaPreferencial { get => codigoFilialRetiradaPreferencial; set => codigoFilialRetiradaPreferencial = value; }
        public int? OidFilialRetiraDefault { get => oidFilialRetiraDefault; set => oidFilialRetiraDefault = value; }
        public string TipoEntrega { get => tipoEntrega; set => tipoEntrega = value; }
        /// <summary>
        /// An int, not int?, so a reader cannot distinguish "not provided" from 0 here.
        /// </summary>
        public int DigitarQuantidadeItensNoCaixa { get => digitarQuantidadeItensNoCaixa; set => digitarQuantidadeItensNoCaixa = value; }
        public int? OidSistemaTintometrico { get => oidSistemaTintometrico; set => oidSistemaTintometrico = value; }
        public string TipoComponenteTintometrico { get => tipoComponenteTintometrico; set => tipoComponenteTintometrico = value; }
        public int? CodigoComponenteTintometrico { get => codigoComponenteTintometrico; set => codigoComponenteTintometrico = value; }
        public int? CodigoEmbalagemTintometrico { get => codigoEmbalagemTintometrico; set => codigoEmbalagemTintometrico = value; }
        public int? CodigoColecaoTintometrico { get => codigoColecaoTintometrico; set => codigoColecaoTintometrico = value; }
        public string TextoTecnico { get => textoTecnico; set => textoTecnico = value; }
        public bool? VendidoNoSite { get => vendidoNoSite; set => vendidoNoSite = value; }
        /// <summary>
        /// A with-expression copies all fields shallowly, so the new instance shares the same
        /// string references as its source. Setting a property on the copy still leaves the source
        /// unchanged.
        /// </summary>
        public int MetodoCalculoFrete { get => metodoCalculoFrete; set => metodoCalculoFrete = value; }
    }
}
