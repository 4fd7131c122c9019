/*
 * Lists invoices rejected in the custo médio process, filtered by an optional date range, situação
 * and motivo, and returns them to Fox as a cursor. Fox passes each filter as object, with DBNull
 * meaning no filter. The filters are cast into the use case Input, the use case runs against a
 * context from ObterDBContext, and successful results are flattened into CursorRejeicao rows. Any
 * exception, including a failed cast, comes back as an exception result rather than propagating.
 */
using Enterprise.DB;
using Enterprise.UseCases.CustoMedio;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.CustoMedio;

public class ObterNotasFiscaisComRejeicaoCustoMedio {
    /// <summary>
    /// Flat row built for each rejected invoice. Several members are renamed from the use case
    /// item, such as Filial from CodigoFilial and Inconsistencia from CodigoMotivo.
    /// </summary>
    private record CursorRejeicao {
                // Chave
                public int NumeroOrdem { get; set; }

                // Identificação da nota
                public string Filial { get; set; }
                public DateTime? DataHora { get; set; }
                public string NotaFiscal { get; set; }
                public string Tipo { get; set; }
                public DateTime? DataNota { get; set; }
                public string Tpo { get; set; }
                public string CodigoNomeTpo { get; set; }
                public string Fornecedor { get; set; }
                public decimal ValorContabil { get; set; }

                // Inconsistência
                public int? Inconsistencia { get; set; }
                public string InconsistenciaDescricao { get; set; }
                public int? Situacao { get; set; }
                public string SituacaoDescricao { get; set; }

                // Quantidade de registros relacionados para exibição dos links
                public int Itens { get; set; }
                public int Historico { get; set; }
    }
    public ResultadoOperacaoFox Executar(object dataInicial, object dataFinal, object situacao, object codigoMotivo, bool testeUnitario) {
        try {
            using var context = new ObterDBContext().Obter(testeUnitario);

            var useCase = new Enterprise.UseCases.CustoMedio.ObterNotasFiscaisComRejeicaoCustoMedio();

            // Each argument that is not DBNull is unboxed by a direct cast, so it must already
            // hold a value of the expected type. A value of the wrong type, such as a string for
            // DataInicial, throws InvalidCastException, which the catch turns into an exception
            // result.
            var input = new Enterprise.UseCases.CustoMedio.ObterNotasFiscaisComRejeicaoCustoMedio.Input {
                DataInicial = dataInicial is DBNull ? null : (DateTime?)dataInicial,
                DataFinal = dataFinal is DBNull ? null : (DateTime?)dataFinal,
                Situacao = situacao is DBNull ? null : (SituacaoRejeicaoCustoOnline?)situacao,
                CodigoMotivo = codigoMotivo is DBNull ? null : (CodigoMotivoRejeicaoCustoMedio?)codigoMotivo
            };

            var operacao = useCase.Executar(input, context);

            var resultado = new ResultadoOperacaoFox {
                Status = operacao.Status,
                Erro = operacao.Erro
            };

            // On failure Resultado stays unset and only Status and Erro reach Fox.
            if(operacao.Status == StatusOperacao.SUCESSO) {
                resultado.Resultado = CursorFox.ConverterListaParaCursorFox(operacao.Resultado.Itens.Select(p =>
                    new CursorRejeicao {
                        Filial = p.CodigoFilial,
                        DataHora = p.DataHoraRejeicao,
                        NumeroOrdem = p.NumeroOrdem,
                        NotaFiscal = p.NotaFiscal,
                        Tipo = p.Tipo,
                        DataNota = p.DataNotaFiscal,
                        Tpo = p.Tpo,
                        CodigoNomeTpo = p.CodigoNomeTpo,
                        Fornecedor = p.Fornecedor,
                        ValorContabil = p.ValorContabil,
                        Inconsistencia = (int?)p.CodigoMotivo,
                        InconsistenciaDescricao = p.Motivo,
                        Situacao = (int?)p.Situacao,
                        SituacaoDescricao = p.SituacaoDescricao,
                        Itens = p.QuantidadeItens,
                        Historico = p.QuantidadeHistorico
                    }));
            }

            return resultado;
        }
        catch(Exception ex) {
            return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
        }
    }
}
