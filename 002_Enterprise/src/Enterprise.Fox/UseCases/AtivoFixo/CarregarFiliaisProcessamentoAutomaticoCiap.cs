/*
 * Converts a Fox array of branch codes plus a month and year into input for the domain use case of
 * the same name, runs it on a database context chosen by the test flag, and returns its status and
 * error in a ResultadoOperacaoFox. On success the branch list is flattened into a Fox cursor of
 * CursorFiliais rows; on any exception a ResultadoOperacaoFox built from the exception is returned
 * instead.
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
    public class CarregarFiliaisProcessamentoAutomaticoCiap
    {
        /// <summary>
        /// The method only reads filiais and passes it to ConverterArrayFoxParaLista&lt;string&gt;
        /// as a list of branch codes.
        /// </summary>
        public ResultadoOperacaoFox Executar(ref object filiais, int mes, int ano, bool testeUnitario)
        {
            try
            {
                // The using block disposes the context on both the normal return and an exception.
                using (var db = new ObterDBContext().Obter(testeUnitario))
                {
                    var useCase = new Enterprise.UseCases.AtivoFixo.CarregarFiliaisProcessamentoAutomaticoCiap();

                    var input = new Enterprise.UseCases.AtivoFixo.CarregarFiliaisProcessamentoAutomaticoCiap.Input()
                    {
                        CodigosFiliais = CursorFox.ConverterArrayFoxParaLista<string>(filiais).ToList(),
                        Mes = mes,
                        Ano = ano
                    };

                    var res = useCase.Executar(input, db);

                    var operacao = new ResultadoOperacaoFox()
                    {
                        Status = res.Status,
                        Erro = res.Erro
                    };

                    // Resultado stays unset on failure, so callers get only Status and Erro.
                    if (res.Status == StatusOperacao.SUCESSO)
                    {
                        operacao.Resultado = CursorFox.ConverterListaParaCursorFox<CursorFiliais>(res.Resultado.Filiais.Select(p => new CursorFiliais
                        {
                            Filial = p.CodigoFilial,
                            Nome = p.Nome,
                            ParticipaProcessamentoAutomaticoCiap = p.ParticipaProcessamentoAutomaticoCiap,
                            CiapProcessado = p.CiapProcessado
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
        /// Each property becomes one cursor column, fed from the matching field of each branch in
        /// the use-case result.
        /// </summary>
        private record CursorFiliais
        {
            public string Filial { get; set; }
            public string Nome { get; set; }
            public bool ParticipaProcessamentoAutomaticoCiap { get; set; }
            public bool CiapProcessado { get; set; }

        }
    }
}
