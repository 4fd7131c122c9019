/*
 * Lists pending loads (cargas) for a Fox caller by opening a database context and running the core
 * ListarCargasPendentes use case. Its status and error are copied into a ResultadoOperacaoFox. On
 * success each load is reduced to its number and reservation date, and the list is converted into
 * a Fox cursor. Any exception becomes an exception result instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.Carga;

public class ListarCargasPendentes
{
    public ResultadoOperacaoFox Executar(bool testeUnitario)
    {
        ResultadoOperacaoFox resultadoFinal;
        
        try
        {
            // The flag decides which context ObterDBContext builds, and the using block disposes
            // that context once the result has been built.
            using (EnterpriseDBContext enterpriseDbContext = new ObterDBContext().Obter(testeUnitario))
            {
                var useCase = new Enterprise.UseCases.Carga.ListarCargasPendentes();
                var useCaseResultado = useCase.Executar(enterpriseDbContext);

                resultadoFinal = new ResultadoOperacaoFox
                                 {
                                     Status = useCaseResultado.Status,
                                     Erro = useCaseResultado.Erro
                                 };

                // On any status other than SUCESSO, Resultado is left unset and only Status and
                // Erro reach the caller.
                if (useCaseResultado.Status == StatusOperacao.SUCESSO)
                   resultadoFinal.Resultado = useCaseResultado.Resultado.Cargas
                                                              .Select(p => new CursorCargas
                                                                           {
                                                                               NumeroCarga = p.NumeroCarga,
                                                                               Reservado = p.DataReserva
                                                                           })
                                                              .ConverterListaParaCursorFox();
            }
            
        }
        catch(Exception e)
        {
            resultadoFinal = ResultadoOperacaoFox.ObterResultadoExcecao(e);
        }

        return resultadoFinal;
    }
    
    /// <summary>
    /// Row shape of the returned cursor: DataReserva is exposed as Reservado and stays null when
    /// the load has no reservation date.
    /// </summary>
    private record CursorCargas
    {
        public int NumeroCarga { get; set; }
        public DateTime? Reservado { get; set; }
    }
}
