using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.Models;

namespace Enterprise.UseCases.ColetaPrecos.Contratos
{

    /// <summary>
    /// Read model for a supplier message and its external fill-in link. The int ids read 0 when
    /// never set, while the DateTime? and decimal? fields stay null when absent. Encerrado is an
    /// int?, not a bool, so null, 0 and any other value are all distinct states. As a record with
    /// setters, equality compares every property, so changing one after using an instance as a
    /// dictionary or set key changes its hash.
    /// </summary>
    public record HistoricoRecadoOutput
    {
        /***************************************
         *************PROPRIEDADES**************
         ***************************************/

        /// OID
        public int Oid { get; set; }

        /// <summary>
        /// Item informado pelo usuario.
        /// </summary>
        /// ItemOid
        public int ItemOid { get; set; }

        /// <summary>
        /// Categoria do fornecedor.
        /// </summary>
        /// CategoriaOid
        public int CategoriaOid { get; set; }

        /// <summary>
        /// Usuario que criou o recado.
        /// </summary>
        /// CriadoPorOid
        public int CriadoPorOid { get; set; }

        /// <summary>
        /// Usuario que leu o recado.
        /// </summary>
        /// LidoPorOid
        public int LidoPorOid { get; set; }

        /// <summary>
        /// Assunto do recado.
        /// </summary>
        /// Assunto
        public string Assunto { get; set; }

        /// <summary>
        /// Texto do recado.
        /// </summary>
        /// Texto
        public string Texto { get; set; }

        /// <summary>
        /// Contato a falar do recado.
        /// </summary>
        /// Contato
        public string Contato { get; set; }

        /// <summary>
        /// Telefone do contato para falar do recado.
        /// </summary>
        /// TelefoneContato
        public string TelefoneContato { get; set; }

        /// <summary>
        /// Data da criação do recado.
        /// </summary>
        /// DataCriacao
        public System.DateTime? DataCriacao { get; set; }

        /// <summary>
        /// Data que o usuario leu a coleta.
        /// </summary>
        /// DataLeitura
        public System.DateTime? DataLeitura { get; set; }

        /// <summary>
        /// Identificador de acesso do link externo.
        /// </summary>
        /// IdentificadorAcessoExterno
        public string IdentificadorAcessoExterno { get; set; }

        /// <summary>
        /// Fornecedor do recado.
        /// </summary>
        /// FornecedorOid
        public int FornecedorOid { get; set; }

        /// <summary>
        /// Validade do link.
        /// </summary>
        /// Validade
        public System.DateTime? Validade { get; set; }

        /// <summary>
        /// Forma de pagar do cadastro do fornecedor.
        /// </summary>
        /// FormaDePagarOid
        public int? FormaDePagarOid { get; set; }

        /// <summary>
        /// Valor do frete.
        /// </summary>
        /// ValorFrete
        public decimal? ValorFrete { get; set; }

        /// <summary>
        /// Valor de outras despesas.
        /// </summary>
        /// ValorOutrasDespesas
        public decimal? ValorOutrasDespesas { get; set; }

        /// <summary>
        /// Se está encerrado.
        /// </summary>
        /// Encerrado
        public int? Encerrado { get; set; }

        /// <summary>
        /// Text do campo observação do rascunho do fornecedor.
        /// </summary>
        /// ObservacaoRascunho
        public string ObservacaoRascunho { get; set; }

        /// <summary>
        /// Texto da observação da coleta, onde aparece no formulario de preenchimento.
        /// </summary>
        /// ObservacaoColeta
        public string ObservacaoColeta { get; set; }

        /// <summary>
        /// Texto falando o tempo que falta.
        /// </summary>
        /// TempoFaltanteParaPreenchimento
        public string TempoFaltanteParaPreenchimento { get; set; }
    }

    /// <summary>
    /// Supplier address and contact data for the collection form. Record equality compares Emails
    /// and Telefones by list reference, not by contents, so two instances with equal addresses held
    /// in different lists are unequal. A copy made with `with` shares the same list objects. Both
    /// lists are null unless assigned.
    /// </summary>
    public record DadosDoFornecedorColetaOutput
    {
        /// <summary>
        ///  nome rua do fornecedor.
        /// </summary>
        public string Rua { get; set; }

        /// <summary>
        /// Numero da casa do endereço.
        /// </summary>
        public string Numero { get; set; }

        /// <summary>
        /// Nome do bairro.
        /// </summary>
        public string Bairro { get; set; }

        /// <summary>
        /// Nome da cidade.
        /// </summary>
        public string CidadeProvincia { get; set; }

        /// <summary>
        /// sigla do estado.
        /// </summary>
        public string Sigla { get; set; }

        /// <summary>
        /// Cep da casa do fornecedor.
        /// </summary>
        public string Cep { get; set; }

        /// <summary>
        /// Emails do cadastro do fornecedor.
        /// </summary>
        public List<string> Emails { get; set; }

        /// <summary>
        /// Telefones do cadastro do fornecedor.
        /// </summary>
        public List<string> Telefones { get; set; }

        /// <summary>
        /// Nome do cadastro do fornecedor.
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Contato do cadastro do fornecedor.
        /// </summary>
        public string Contato { get; set; }

        /// <summary>
        /// Cnpj do fornecedor.
        /// </summary>
        public string CNPJ { get; set; }
    }
}
