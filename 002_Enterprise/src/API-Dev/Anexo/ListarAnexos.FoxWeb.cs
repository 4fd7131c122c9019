/*
 * Lists the attachments of an entity for a Fox caller and returns a ResultadoOperacaoFox object
 * rather than a JSON string. Status and Erro are always copied from the use case. Resultado is
 * filled with a Fox cursor of CursorAnexo rows only on success.
 */
using Enterprise.DB;
using Enterprise.UseCases.Anexo;
using ListarAnexosFunc = Enterprise.UseCases.Anexo.ListarAnexos;

namespace Enterprise.Fox.UseCases.Anexo;

public class ListarAnexos
{
    public ResultadoOperacaoFox Executar(int entidadeOid)
    {
        try
        {
            using var context = new ObterDBContext().Obter();
            var casoDeUso = new ListarAnexosFunc();
            var input = new ListarAnexosFunc.Input { EntidadeOid = entidadeOid };
            var resultado = casoDeUso.Executar(input, context);
            var resultadoFox = new ResultadoOperacaoFox
            {
                Status = resultado.Status,
                Erro = resultado.Erro
            };
            if (resultado.Status == StatusOperacao.SUCESSO)
            {
                // Each row carries RItem equal to the requested entidadeOid. For example,
                // entidadeOid 42 with three attachments gives three rows, all with RItem 42.
                resultadoFox.Resultado = resultado.Resultado.Itens.Select(
                    p => new CursorAnexo
                    {
                        OidAnexo = p.OidAnexo,
                        OidItemExterno = p.OidItemExterno,
                        RItem = entidadeOid,
                        NomeAnexo = p.NomeAnexo,
                        DataAnexo = p.DataAnexo
                    }
                ).ConverterListaParaCursorFox();
            }
            return resultadoFox;
        }
        catch (Exception exception)
        {
            // Exceptions are handed to ResultadoOperacaoFox's own helper and are not serialized
            // here.
            return ResultadoOperacaoFox.ObterResultadoExcecao(exception);
        }
    }

    /// <summary>
    /// Row type that ConverterListaParaCursorFox turns into the returned cursor.
    /// </summary>
    private record CursorAnexo
    {
        public int OidAnexo { get; set; }
        public int OidItemExterno { get; set; }
        public int RItem { get; set; }
        public string NomeAnexo { get; set; }
        public DateTime DataAnexo { get; set; }
    }
}
