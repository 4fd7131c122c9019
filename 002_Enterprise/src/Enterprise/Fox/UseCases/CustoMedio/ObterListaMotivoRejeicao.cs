/*
 * Runs the shared use case that lists rejection reasons against a database context and turns its
 * outcome into a Fox operation result. On success the reasons become a cursor of Id and Motivo
 * rows, and any exception is returned as an exception result instead of being thrown.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.CustoMedio;

public class ObterListaMotivoRejeicao {
    private record CursorMotivo {
        public int Id { get; set; }
        public string Motivo { get; set; }
    }

    public ResultadoOperacaoFox Executar(bool testeUnitario) {
        try {
            using var context = new ObterDBContext().Obter(testeUnitario);

            var useCase = new Enterprise.UseCases.CustoMedio.ObterListaMotivoRejeicao();
            var operacao = useCase.Executar(context);

            var resultado = new ResultadoOperacaoFox { 
                Status = operacao.Status, 
                Erro = operacao.Erro
            };

            // On failure Resultado is left unset, so only Status and Erro carry the outcome back
            // to Fox.
            if(operacao.Status == StatusOperacao.SUCESSO) {
                resultado.Resultado = CursorFox.ConverterListaParaCursorFox(operacao.Resultado.Motivos.Select(p =>
                    new CursorMotivo {
                        Id = p.Id,
                        Motivo = p.Motivo
                    }));
            }

            return resultado;
        }
        catch(Exception ex) {
            return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
        }
    }
}
