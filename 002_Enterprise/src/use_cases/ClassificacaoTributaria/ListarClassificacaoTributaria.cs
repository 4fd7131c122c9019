/*
 * Lists tax classifications for COM callers, filtered by classification code and CST code, and can
 * ask the listing use case to refresh the table first. On success, each item is projected into the
 * private CursorCapa record, and the sequence is converted by
 * CursorFox.ConverterListaParaCursorFox into the Resultado handed back. On failure, only Status
 * and Erro are set. The database context is disposed when Executar returns, including on the
 * exception path.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Enterprise.DB;
using Enterprise.UseCases.ClassificacaoTributaria;

namespace Enterprise.Fox.UseCases.ClassificacaoTributaria;

[ComVisible(true)]
public class ListarClassificacaoTributaria
{
    /// <summary>
    /// atualizarTabelaClassificacaoTributaria defaults to false, so a caller that omits it sends a
    /// listing request without the refresh flag set.
    /// </summary>
    public ResultadoOperacaoFox Executar(string codigoClassificacaoTributaria, string codigoCST, bool atualizarTabelaClassificacaoTributaria = false)
    {
        try
        {
            using var dbContext = new ObterDBContext().Obter();
            var useCase = new Enterprise.UseCases.ClassificacaoTributaria.ListarClassificacaoTributaria();

            var input = new Enterprise.UseCases.ClassificacaoTributaria.ListarClassificacaoTributaria.Input()
            {
                CodigoClassificacaoTributaria = codigoClassificacaoTributaria,
                CodigoCST = codigoCST,
                AtualizarTabelaClassificacaoTributaria = atualizarTabelaClassificacaoTributaria
            };

            // The refresh is not run here. A new update use case instance is handed to the listing
            // use case together with the input flag and the same dbContext.
            var resultado = useCase.Executar(input, dbContext, new Enterprise.UseCases.ClassificacaoTributaria.AtualizarTabelaClassificacaoTributaria());

            var resultadoOperacaoFox = new ResultadoOperacaoFox()
            {
                Status = resultado.Status,
                Erro = resultado.Erro
            };

            if (resultado.Status == StatusOperacao.SUCESSO)
            {
                // Select is deferred, so the projection into CursorCapa happens only as
                // ConverterListaParaCursorFox reads the sequence, while still inside the try and
                // before dbContext is disposed.
                resultadoOperacaoFox.Resultado = CursorFox.ConverterListaParaCursorFox(resultado.Resultado.ClassificacoesTributarias.Select(p => new CursorCapa()
                {
                    CodigoClassificacaoTributaria = p.CodigoClassificacaoTributaria,
                    CodigoSituacaoTributaria = p.CodigoSituacaoTributaria,
                    Nome = p.Nome,
                    Descricao = p.Descricao,
                    IndicadorDeRedutorBC = p.IndicadorDeRedutorBC,
                    IndicadorDeGTribRegular = p.IndicadorDeGTribRegular,
                    IndicadorDeCredPres = p.IndicadorDeCredPres,
                    IndicadorDeMono = p.IndicadorDeMono,
                    IndicadorDeMonoReten = p.IndicadorDeMonoReten,
                    IndicadorDeMonoRet = p.IndicadorDeMonoRet,
                    IndicadorDeMonoDif = p.IndicadorDeMonoDif,
                    IndicadorDeEstornoCredito = p.IndicadorDeEstornoCredito,
                    AtualizadoEm = p.AtualizadoEm,
                    AtualizadoPorNome = p.AtualizadoPorNome,
                }));
            }

            return resultadoOperacaoFox;
        }
        catch (Exception e)
        {
            return ResultadoOperacaoFox.ObterResultadoExcecao(e);
        }
    }

    /// <summary>
    /// CursorCapa holds the columns passed to the cursor converter: text codes, name and
    /// description, boolean indicators, the updater's name, and a nullable AtualizadoEm that stays
    /// null for items with no update date.
    /// </summary>
    private record CursorCapa
    {
        public string CodigoClassificacaoTributaria { get; set; }
        public string CodigoSituacaoTributaria { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public bool IndicadorDeRedutorBC { get; set; }
        public bool IndicadorDeGTribRegular { get; set; }
        public bool IndicadorDeCredPres { get; set; }
        public bool IndicadorDeMono { get; set; }
        public bool IndicadorDeMonoReten { get; set; }
        public bool IndicadorDeMonoRet { get; set; }
        public bool IndicadorDeMonoDif { get; set; }
        public bool IndicadorDeEstornoCredito { get; set; }
        public DateTime? AtualizadoEm { get; set; }
        public string AtualizadoPorNome { get; set; }
    }
}
