/*
 * Checks each incoming receivable document against the database and reports the ones whose
 * SituacaoPrevisao is already Consolidado. Executar wraps the work so that any exception becomes a
 * failure result instead of propagating. _Executar queries ContasAReceber once per item without
 * tracking. _FormatarMensagem builds the warning text for each match, and nothing is written back.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Recebimento;

public class VerificarArquivoConsolidado
{
    public ResultadoOperacao<VerificarArquivoConsolidadoOutput> Executar
       (VerificarArquivoConsolidadoInput input,
        EnterpriseDBContext dbContext)
    {
        try
        {
            var resultadoOperacao = new ResultadoOperacao<VerificarArquivoConsolidadoOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _Executar(input, dbContext),
            };
            return resultadoOperacao;
        }
        catch(Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<VerificarArquivoConsolidadoOutput>.Obter(ex);
        }
    }

    private static VerificarArquivoConsolidadoOutput _Executar
       (VerificarArquivoConsolidadoInput input,
        EnterpriseDBContext dbContext)
    {
        var output = new VerificarArquivoConsolidadoOutput
        {
            Consolidados = [],
        };

        // A null ReceberVarios throws here and Executar turns it into a failure result, while an
        // empty list yields an empty Consolidados.
        foreach(var item in input.ReceberVarios)
        {
            // Any returns false when no row has this Oid, so a document that is missing from the
            // database is simply not reported.
            var consolidado =
                dbContext.ContasAReceber.AsNoTracking()
                       .Where(p => p.Oid == item.OidDocumentoDeOrigem)
                       .Any(p => p.SituacaoPrevisao == SituacaoPrevisao.Consolidado);

            if(consolidado)
            {
                var outputItem = new VerificarArquivoConsolidadoOutputItem
                {
                    OidDocumentoDeOrigem = item.OidDocumentoDeOrigem,
                    Mensagem = _FormatarMensagem(item),
                };

                output.Consolidados.Add(outputItem);
            }
        }

        return output;
    }

    private static string _FormatarMensagem(VerificarArquivoConsolidadoInputItem item)
    {
        // The lines are joined with Environment.NewLine, and a null Codigo, Tipo or Filial renders
        // as empty text. A ValorNominal of 12.5 prints as 12.50, using the current culture's
        // decimal separator.
        string[] textos =
        [
            "O documento abaixo foi consolidado por outra rotina. O mesmo será ignorado.",
            $"Documento: {item.Codigo} - {item.Tipo}",
            $"Filial: {item.Filial}",
            $"Vencimento: {item.Vencimento:dd/MM/yyyy}",
            $"Valor Nominal: {item.ValorNominal:0.00}",
        ];

        return string.Join(Environment.NewLine, textos);
    }
}
