namespace Enterprise.UseCases.Financeiro.Receber;

/// <summary>Filtros da consulta de saldos em aberto das contas a receber dos clientes numa data de referência.</summary>
public record ConsultarSaldosDeClientesInput
{
    /// <summary>Data em que o saldo é apurado (sem ela, a data atual do banco).</summary>
    public DateTime? DataReferencia { get; set; }
    public DateTime? EmissaoInicial { get; set; }
    public DateTime? EmissaoFinal { get; set; }
    public DateTime? VencimentoInicial { get; set; }
    public DateTime? VencimentoFinal { get; set; }

    /// <summary>Códigos das filiais (vazio: todas as filiais autorizadas ao usuário na empresa corrente).</summary>
    public string[] FilialCodigo { get; set; }
    public int[] ClienteOid { get; set; }
    public int[] FonteReceitaId { get; set; }
    public int[] TpOOid { get; set; }
    public int[] TipoCobrancaOid { get; set; }
    public int[] TipoDocumentoOid { get; set; }

    /// <summary>Soma encargos e subtrai descontos previstos para a data de referência.</summary>
    public bool ConsiderarEncargosDescontos { get; set; }
    /// <summary>Inclui documentos ainda previstos quando vêm de uma nota fiscal.</summary>
    public bool? ConsiderarDocumentosPrevistosComNota { get; set; }
    public bool MostrarSituacaoAtualDocumento { get; set; }
    /// <summary>Mostra o TpO do documento de origem em vez do TpO da conta.</summary>
    public bool MostrarTpODocumentoDeOrigem { get; set; }
    public bool DesconsiderarDocumentosCancelados { get; set; }
    public bool DesconsiderarDocumentosDescontadosEmBordero { get; set; }
}

/// <summary>Um documento em aberto de um cliente, com o saldo na data de referência.</summary>
public record ConsultarSaldosDeClientesOutput
{
    public int DocumentoOid { get; set; }
    public string Documento { get; set; }
    public int ClienteOid { get; set; }
    public string Cliente { get; set; }
    public string Filial { get; set; }
    public string FilialCodigo { get; set; }
    public string TpO { get; set; }
    public DateTime Emissao { get; set; }
    public DateTime? Vencimento { get; set; }
    public decimal Valor { get; set; }
    public string Situacao { get; set; }
    public DateTime? DataSituacao { get; set; }
}
