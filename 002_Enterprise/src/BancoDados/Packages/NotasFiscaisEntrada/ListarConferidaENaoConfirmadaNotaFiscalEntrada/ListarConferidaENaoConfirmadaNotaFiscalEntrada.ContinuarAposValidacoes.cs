/*
 * Builds one EF query in stages, with each filter narrowing it, and runs it only once at ToList.
 * The branch and date filters always apply, while supplier, number and series apply only when
 * filled in.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using static Enterprise.Utils.Constantes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.NotasFiscaisEntrada
{
    public partial class ListarConferidaENaoConfirmadaNotaFiscalEntrada
    {
        // Notas fiscais de entrada já conferidas e ainda não confirmadas: a última situação gravada no log de operação
        // da nota é "aguardando a confirmação da entrada"; filtradas pelas filiais, fornecedores, período de chegada, número e série.
        public ResultadoOperacao<List<ListarConferidaENaoConfirmadaNotaFiscalEntradaOutput>> _ContinuarAposValidacoes(ListarConferidaENaoConfirmadaNotaFiscalEntradaInput filtros, EnterpriseDBContext dbContext)
        {
            // Filiais must not be null. Blank entries are dropped, so "01, ,02" gives ["01","02"].
            var filiais = filtros.Filiais.Split(",").Select(f => f.Trim()).Where(f => f != "").ToList();

            var query = dbContext.NotasFiscaisEntradas.Where(p => p.DataCancelamento == null && filiais.Contains(p.CodigoFilial));

            if (!string.IsNullOrWhiteSpace(filtros.OidsFornecedor))
            {
                // Entries that are not numbers, or not positive, become 0 and are discarded, so
                // "5,x,7" gives [5,7]. If every entry is discarded, the list is empty and no note
                // matches.
                var fornecedores = filtros.OidsFornecedor.Split(",").Select(f => int.TryParse(f.Trim(), out int oid) ? oid : 0).Where(f => f > 0).ToList();
                query = query.Where(p => fornecedores.Contains(p.OidFornecedor));
            }

            // Both dates are required, since .Value throws when either is null.
            var dataInicial = filtros.DataChegadaInicial.Value.Date;
            // The range is half-open on the next midnight, so a final date of 10/03 covers up to
            // 10/03 23:59:59.
            var dataFinal = filtros.DataChegadaFinal.Value.Date.AddDays(1);
            query = query.Where(p => p.DataChegada >= dataInicial && p.DataChegada < dataFinal);

            // Number and series must match exactly, with no trimming or padding.
            if (!string.IsNullOrWhiteSpace(filtros.NumeroNotaFiscal))
                query = query.Where(p => p.NumeroNota == filtros.NumeroNotaFiscal);

            if (!string.IsNullOrWhiteSpace(filtros.SerieNotaFiscal))
                query = query.Where(p => p.Serie == filtros.SerieNotaFiscal);

            // Only the log row with the highest NumeroOperacao decides. A note with no log rows
            // gets the default value, so it never counts as awaiting confirmation.
            query = query.Where(p => dbContext.LogsOperacaoEntradaSaida.Where(q => q.NumeroOrdem == (int?)p.NumeroOrdem).OrderByDescending(q => q.NumeroOperacao).Select(q => q.SituacaoNota).FirstOrDefault() == SituacaoConferenciaNotaFiscal.AGUARDANDO_CONFIRMACAO_DA_ENTRADA);

            // The inner join on Filiais drops notes whose branch is not registered. The left join
            // keeps notes with no matching supplier, leaving NomeFonecedor null.
            var resultado = (from nota in query
                             join filial in dbContext.Filiais on nota.CodigoFilial equals filial.CodigoFilial
                             join fornecedor in dbContext.Pessoas on nota.OidFornecedor equals fornecedor.Oid into _fornecedor
                             from fornecedor in _fornecedor.DefaultIfEmpty()
                             orderby nota.CodigoFilial, nota.DataChegada, nota.NumeroNota
                             select new ListarConferidaENaoConfirmadaNotaFiscalEntradaOutput
                             {
                                 CodigoFilial = nota.CodigoFilial,
                                 NumeroNota = nota.NumeroNota,
                                 Serie = nota.Serie,
                                 DataChegada = nota.DataChegada,
                                 Nome = filial.Nome,
                                 ValorContabilizacao = nota.ValorContabil,
                                 NumeroOrdem = nota.NumeroOrdem,
                                 OidFonecedor = nota.OidFornecedor,
                                 NomeFonecedor = fornecedor.Nome
                             }).ToList();

            // An empty list is still a success.
            return new ResultadoOperacao<List<ListarConferidaENaoConfirmadaNotaFiscalEntradaOutput>> { Resultado = resultado, Status = StatusOperacao.SUCESSO };
        }
    }
}
