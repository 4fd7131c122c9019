/*
 * Inserts one LogsRecalculosCustoMedioOnline row per input item, then reads the new rows back with
 * supplier, incoming invoice and TPO data attached and returns them. Executar validates first,
 * then adds and saves every item in one SaveChanges call. Only after that does it query, because
 * the query filters on the Ids of the just-saved entities. Validation failures and any thrown
 * exception both come back as a failed ResultadoOperacao rather than propagating.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CustoMedio
{
  public class AdicionarItensFilaReprocessamento : IAdicionarItensFilaReprocessamento
  {
    /// <summary>
    /// The exception handler also covers the database work, so an error raised after SaveChanges
    /// still yields a failure result even though the rows are already stored.
    /// </summary>
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
    {
      try
      {
        if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
          return ResultadoOperacao<Output>.Falha(erroSistema);

        return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, obterDataHoraBD));
      }
      catch (Exception ex)
      {
        return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
      }
    }

    public record Input 
    {
      /// <summary>
      /// Each entry becomes exactly one inserted row and, after enrichment, at least one
      /// OutputItem.
      /// </summary>
      public List<InputItem> Itens { get; set; }
    }

    public record InputItem
    {
      public string CodigoFilial { get; set; }
      public int? NumeroOrdem { get; set; }
      public string NumeroNota { get; set; }
      public string Serie { get; set; }
      public int? FornecedorOid { get; set; }
      public DateTime Data { get; set; }
      public string Tipo { get; set; }
      public string CodigoProduto { get; set; }
      public decimal? QuantidadeProduto { get; set; }
      public bool InclusaoManual { get; set; }
      public string Historico { get; set; }
      public int UsuarioOid { get; set; }
    }

    /// <summary>
    /// The only rule checked is that input is not null; its message is substituted into the E000A
    /// text through the %mensagem placeholder.
    /// </summary>
    private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
    {
      var resultadoValidacao = new PipelineValidacoes<Input>(input).Adicionar(p => p != null, "Dados de entrada inválidos.").Executar();

      if (!resultadoValidacao.DadosValidos)
      {
        erroSistema = new ErroSistema
        {
          CodigoErro = "E000A",
          Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
          {
            {"%mensagem", resultadoValidacao.Mensagem}
          })
        };

        return false;
      }

      erroSistema = null;
      return true;
    }

    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
    {
      // The database clock is read once, so every row in the batch gets the same CriadoEm value.
      var dataHoraBD = obterDataHoraBD.Executar(dbContext);

      // ToArray keeps these exact entity instances so the query below can read their Id values
      // after SaveChanges and later pair each result with its entity.
      var adicionar = input.Itens.Select(p => new LogRecalculoCustoMedioOnline
      {
        CodigoFilial = p.CodigoFilial,
        NumeroOrdem = p.NumeroOrdem,
        NumeroNota = p.NumeroNota,
        Serie = p.Serie,
        OidFornecedor = p.FornecedorOid,
        Data = p.Data,
        Tipo = p.Tipo,
        CodigoProduto = p.CodigoProduto,
        QuantidadeProduto = p.QuantidadeProduto,
        InclusaoManual = p.InclusaoManual,
        Historico = p.Historico,
        UsuarioOid = p.UsuarioOid,
        CriadoEm = dataHoraBD
      }).ToArray();

      dbContext.LogsRecalculosCustoMedioOnline.AddRange(adicionar);
      dbContext.SaveChanges();

      // Three left joins built from GroupJoin, SelectMany and DefaultIfEmpty: supplier by
      // OidFornecedor, invoice by NumeroOrdem, then TPO by the invoice's TPO against
      // HierarquiaNumero. A row with no match keeps null fields, and several invoices sharing one
      // NumeroOrdem duplicate that row. The Where keeps only this batch's Ids, and ToList runs the
      // query before the in-memory Join with adicionar. For example, a TPO with Codigo " 12 " and
      // Nome "Compra" yields CodigoNomeTpo "12-Compra".
      var queryOutput = dbContext.LogsRecalculosCustoMedioOnline.GroupJoin(dbContext.Pessoas,
          a => a.OidFornecedor, b => b.Oid, (a, b) => new
          {
            LogRecalculoCustoMedioOnline = a,
            Fornecedor = b
          })
          .SelectMany(p => p.Fornecedor.DefaultIfEmpty(), (a, b) => new
          {
            a.LogRecalculoCustoMedioOnline,
            Fornecedor = b
          })
          .GroupJoin(dbContext.NotasFiscaisEntradas, a => a.LogRecalculoCustoMedioOnline.NumeroOrdem, b => b.NumeroOrdem,
              (a, b) => new
              {
                a.LogRecalculoCustoMedioOnline,
                a.Fornecedor,
                NotaFiscalEntrada = b
              })
          .SelectMany(p => p.NotaFiscalEntrada.DefaultIfEmpty(), (a, b) => new
          {
            a.LogRecalculoCustoMedioOnline,
            a.Fornecedor,
            NotaFiscalEntrada = b
          })
          .GroupJoin(dbContext.TPOs, a => a.NotaFiscalEntrada.TPO, b => b.HierarquiaNumero, (a, b) => new
          {
            a.LogRecalculoCustoMedioOnline,
            a.Fornecedor,
            a.NotaFiscalEntrada,
            TPO = b
          })
          .SelectMany(p => p.TPO.DefaultIfEmpty(), (a, b) => new
          {
            a.LogRecalculoCustoMedioOnline,
            a.Fornecedor,
            a.NotaFiscalEntrada,
            TPO = b
          })
          .Where(p => adicionar.Select(p => p.Id).Contains(p.LogRecalculoCustoMedioOnline.Id))
          .Select(p => new
          {
            LogRecalculoCustoMedioOnlineId = p.LogRecalculoCustoMedioOnline.Id,
            FornecedorOid = (int?)p.Fornecedor.Oid,
            Fornecedor = p.Fornecedor.Nome,
            DescricaoProduto = p.LogRecalculoCustoMedioOnline.Produto.Complemento.DescricaoLonga,
            Tpo = p.NotaFiscalEntrada.TPO,
            CodigoNomeTpo = p.TPO != null ? p.TPO.Codigo.Trim() + "-" + p.TPO.Nome : null
          }).ToList()
          .Join(adicionar, 
            a => a.LogRecalculoCustoMedioOnlineId, 
            b => b.Id,
            (a, b) => new
            {
              Complementar = a,
              LogRecalculoCustoMedioOnline = b
            });

      // Data.Value and UsuarioOid.Value come from non-nullable input fields copied above, so both
      // hold values for these rows.
      return new Output
      {
        Itens = queryOutput.Select(p => new OutputItem
        {
          Id = p.LogRecalculoCustoMedioOnline.Id,
          CodigoFilial = p.LogRecalculoCustoMedioOnline.CodigoFilial,
          NumeroOrdem = p.LogRecalculoCustoMedioOnline.NumeroOrdem,
          NumeroNota = p.LogRecalculoCustoMedioOnline.NumeroNota,
          Serie = p.LogRecalculoCustoMedioOnline.Serie,
          Tpo = p.Complementar.Tpo,
          CodigoNomeTpo = p.Complementar.CodigoNomeTpo,
          FornecedorOid = p.Complementar.FornecedorOid,
          Fornecedor = p.Complementar.Fornecedor,
          Data = p.LogRecalculoCustoMedioOnline.Data.Value,
          Tipo = p.LogRecalculoCustoMedioOnline.Tipo,
          CodigoProduto = p.LogRecalculoCustoMedioOnline.CodigoProduto,
          DescricaoProduto = p.Complementar.DescricaoProduto,
          QuantidadeProduto = p.LogRecalculoCustoMedioOnline.QuantidadeProduto,
          InclusaoManual = p.LogRecalculoCustoMedioOnline.InclusaoManual,
          Historico = p.LogRecalculoCustoMedioOnline.Historico,
          UsuarioOid = p.LogRecalculoCustoMedioOnline.UsuarioOid.Value,
        }).ToList()
      };
    }

    public record Output
    {
      public List<OutputItem> Itens { get; set; }
    }

    /// <summary>
    /// Inherits every input field, so a caller gets back what it sent plus the generated Id and the
    /// joined descriptive fields.
    /// </summary>
    public record OutputItem : InputItem
    {
      public int Id { get; set; }
      public string Fornecedor { get; set; }
      public string DescricaoProduto { get; set; }
      public string Tpo { get; set; }
      public string CodigoNomeTpo { get; set; }
    }
  }
}
