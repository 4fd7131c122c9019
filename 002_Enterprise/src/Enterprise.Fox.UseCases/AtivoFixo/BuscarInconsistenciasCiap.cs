/*
 * Adapts the fixed-asset CIAP inconsistency search for a Fox caller. Executar turns DBNull filter
 * arguments into nulls, runs the use case against a database context opened for this call, and
 * copies its status and error into a ResultadoOperacaoFox. Only on success are the inconsistencies
 * flattened into CursorInconsistencias rows and converted into a Fox cursor. Any exception thrown
 * along the way is turned into an error result instead of reaching the caller.
 */
using Enterprise.DB;
using Enterprise.UseCases.AtivoFixo;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.AtivoFixo;

public class BuscarInconsistenciasCiap
{
    public ResultadoOperacaoFox Executar(string codigoFilial, object mes, object ano, object resolvida, bool testeUnitario)
    {
        try
        {
            using EnterpriseDBContext db = new ObterDBContext().Obter(testeUnitario);
            Enterprise.UseCases.AtivoFixo.BuscarInconsistenciasCiap useCase = new Enterprise.UseCases.AtivoFixo.BuscarInconsistenciasCiap();
            // A DBNull argument becomes null, so that filter is left unset. Any other value is
            // unboxed directly, so a boxed type other than Int32 or Boolean throws
            // InvalidCastException, which the catch below returns as an error result.
            Enterprise.UseCases.AtivoFixo.BuscarInconsistenciasCiap.Input input = new Enterprise.UseCases.AtivoFixo.BuscarInconsistenciasCiap.Input()
            {
                CodigoFilial = codigoFilial,
                Mes = mes is DBNull ? null : (Int32?)mes,
                Ano = ano is DBNull ? null : (Int32?)ano,
                Resolvida = resolvida is DBNull ? null : (Boolean?)resolvida
            };

            ResultadoOperacao<Enterprise.UseCases.AtivoFixo.BuscarInconsistenciasCiap.Output> resultado = useCase.Executar(input, db);
            ResultadoOperacaoFox resultadoFox = new ResultadoOperacaoFox()
            {
                Status = resultado.Status,
                Erro = resultado.Erro
            };

            // On failure Resultado stays unset, and the caller reads only Status and Erro.
            if(resultado.Status == StatusOperacao.SUCESSO)
                resultadoFox.Resultado = CursorFox.ConverterListaParaCursorFox<CursorInconsistencias>(resultado.Resultado.Inconsistencias.Select(p => new CursorInconsistencias()
                {
                    Filial = p.CodigoFilial,
                    Tpo = p.TpoCodigo + " - " + p.TpoDescricao,
                    NumeroSerieNF = p.NumeroNota + (!String.IsNullOrWhiteSpace(p.Serie) ? "/" + p.Serie : String.Empty),
                    Data = p.DataChegada,
                    Fornecedor = p.NomeFornecedor,
                    Produto = p.CodigoProduto,
                    Descricao = p.Descricao,
                    Inconsistencia = p.Inconsistencia,
                    Resolvida = p.Resolvida != false ? 1 : 0,
                    ControlePatrimonio = p.ControlePatrimonio,
                    Id = p.Id
                }));
            
            return resultadoFox;
        }
        catch (Exception e)
        {
            return ResultadoOperacaoFox.ObterResultadoExcecao(e);
        }
    }

    private record CursorInconsistencias
    {
        public String Filial { get; set; }
        public String Tpo { get; set; }
        public String NumeroSerieNF { get; set; }
        public DateTime? Data { get; set; }
        public String Fornecedor { get; set; }
        public String Produto { get; set; }
        public String Descricao { get; set; }
        public String Inconsistencia { get; set; }
        public Int32 Resolvida { get; set; }
        public Int32 ControlePatrimonio { get; set; }
        public Int32 Id { get; set; }
    }
}
