#nullable enable
namespace Enterprise.UseCases.Financeiro.Pagar
{
    /// <summary>Filtros da consulta de saldos em aberto das contas a pagar dos fornecedores numa data de referência.</summary>
    public record ConsultarSaldosDeFornecedoresInput
    {
        /// <summary>Data em que o saldo é apurado (sem ela, a data atual do banco).</summary>
        public DateTime? DataReferencia { get; set; }

        /// <summary>Período da data do documento (emissão ou chegada, conforme <see cref="ConsiderarDataEmissaoComoDataDocumento"/>).</summary>
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public DateTime? VencimentoInicial { get; set; }
        public DateTime? VencimentoFinal { get; set; }

        /// <summary>Códigos das filiais (vazio: todas as filiais autorizadas ao usuário na empresa corrente).</summary>
        public string[]? FilialCodigo { get; set; }
        public int[]? FornecedorOid { get; set; }
        public int[]? FonteReceitaId { get; set; }
        public int[]? TpOOid { get; set; }
        public int[]? TipoDocumentoOid { get; set; }

        /// <summary>Soma reajustes/juros e subtrai descontos previstos para a data de referência.</summary>
        public bool ConsiderarEncargosDescontos { get; set; }
        public bool ConsiderarDocumentosPrevistos { get; set; }
        public bool DesconsiderarDocumentosCancelados { get; set; }
        /// <summary>Data do documento = emissão (senão, a data de chegada).</summary>
        public bool ConsiderarDataEmissaoComoDataDocumento { get; set; }
        /// <summary>Desconsidera o IR retido (tipo 10896) já confirmado.</summary>
        public bool DesconsiderarDocumentosIRRetidoConfirmados { get; set; }
    }

    /// <summary>Um documento em aberto de um fornecedor, com o saldo na data de referência.</summary>
    public record ConsultarSaldosDeFornecedoresOutput
    {
        public int DocumentoOid { get; set; }
        public string? Documento { get; set; }
        public int FornecedorOid { get; set; }
        public string? Fornecedor { get; set; }
        public string? Filial { get; set; }
        public string? FilialCodigo { get; set; }
        public string? TpO { get; set; }
        public DateTime DataDocumento { get; set; }
        public DateTime? Vencimento { get; set; }
        public decimal Valor { get; set; }
        public string? Situacao { get; set; }
        public DateTime? DataSituacao { get; set; }
    }
}
