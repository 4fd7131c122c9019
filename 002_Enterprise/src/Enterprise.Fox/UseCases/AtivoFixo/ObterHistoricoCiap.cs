/*
 * Fetches CIAP history for optional month, year and asset-control filters and returns it to the
 * Fox side as a cursor. Each filter that arrives as DBNull becomes null in the use-case input;
 * otherwise it is unboxed as an int. On success every history entry is mapped to a CursorHistorico
 * row, with note number and series combined into one column. Failures come back with Status and
 * Erro only, and exceptions are turned into a result by ResultadoOperacaoFox.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases;
using Enterprise.UseCases.AtivoFixo;
using System;
using System.Linq;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.AtivoFixo
{
    public class ObterHistoricoCiap
    {
        public ResultadoOperacaoFox Executar(object mes, object ano, object controlePatrimonio, bool testeUnitario)
        {
            try
            {
                using (var db = new ObterDBContext().Obter(testeUnitario))
                {
                    var useCase = new Enterprise.UseCases.AtivoFixo.ObterHistoricoCiap();

                    // A boxed value that is not an int fails the unboxing cast, and that exception
                    // is handled by the catch block.
                    var input = new Enterprise.UseCases.AtivoFixo.ObterHistoricoCiap.Input
                    {
                        Mes = mes is DBNull ? null : (int) mes,
                        Ano = ano is DBNull ? null : (int) ano,
                        ControlePatrimonio = controlePatrimonio is DBNull ? null : (int) controlePatrimonio
                    };

                    var res = useCase.Executar(input, db);

                    var operacao = new ResultadoOperacaoFox()
                    {
                        Status = res.Status,
                        Erro = res.Erro
                    };

                    // Resultado is filled only after a successful run; otherwise only Status and
                    // Erro are returned.
                    if (res.Status == StatusOperacao.SUCESSO)
                    {
                        // NumeroSerieNF joins the note and series with a slash only when the
                        // series has visible text: note 123 with series 1 gives "123/1", but a
                        // blank or null series gives "123".
                        operacao.Resultado = CursorFox.ConverterListaParaCursorFox<CursorHistorico>(res.Resultado.Historico.Select(p => new CursorHistorico
                        {
                            Filial = p.CodigoFilial,
                            Periodo = p.Periodo,
                            Historico = p.Historico,
                            Patrimonio = p.CodigoPatrimonio,
                            Descricao = p.Descricao,
                            NumeroSerieNF = p.NumeroNota + (!string.IsNullOrWhiteSpace(p.Serie) ? "/" + p.Serie : string.Empty),
                            Fornecedor = p.Fornecedor,
                            Aquisicao = p.DataAquisicao,
                            DataOperacao = p.DataOperacao,
                            Usuario = p.Usuario
                        }));
                    }

                    return operacao;
                }
            }
            catch (Exception ex)
            {
                return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }
        }

        /// <summary>
        /// Row shape of the history cursor; Aquisicao and DataOperacao are nullable, so entries
        /// without those dates still map.
        /// </summary>
        private record CursorHistorico
        {
            public string Filial { get; set; }
            public string Periodo { get; set; }
            public string Historico { get; set; }
            public string Patrimonio { get; set; }
            public string Descricao { get; set; }
            public string NumeroSerieNF { get; set; }
            public string Fornecedor { get; set; }
            public DateTime? Aquisicao { get; set; }
            public DateTime? DataOperacao { get; set; }
            public string Usuario { get; set; }

        }
    }
}
