/*
 * Fetches source documents for accounts payable through _ObterNoBanco and turns the outcome into a
 * ResultadoOperacao. A database error is copied through, no records become error E000D, and
 * exceptions are converted by the shared helper.
 */
namespace Enterprise.UseCases.Financeiro.Pagar;

public partial class BuscarDocumentoDeOrigemPagar {
    public ResultadoOperacao<BuscarDocumentoDeOrigemPagarOutput> Executar(
        BuscarDocumentoDeOrigemPagarInput filtros,
        int? pagina,
        int? tamanhoPagina,
        Enterprise.Web.UsuarioLogado usuario,
        DB.EnterpriseDBContext dbContext) {
        try {
            var resultado = new ResultadoOperacao<BuscarDocumentoDeOrigemPagarOutput> {
                Resultado = null,
                Erro = null
            };

            var resultadoBanco = _ObterNoBanco(filtros, pagina, tamanhoPagina, usuario, dbContext);

            if (resultadoBanco.Status == StatusOperacao.ERRO) {
                resultado.Status = StatusOperacao.ERRO;
                resultado.Erro = resultadoBanco.Erro;

                return resultado;
            }

            // A null or empty DocumentoDeOrigemPagar list counts as not found, because the
            // null-conditional chain makes the comparison false.
            if (resultadoBanco?.Resultado?.DocumentoDeOrigemPagar?.Count > 0) {
                resultado.Resultado = resultadoBanco.Resultado;
                resultado.Status = StatusOperacao.SUCESSO;
            } else {
                resultado.Status = StatusOperacao.ERRO;
                // With Oid 42 the message names document 42; a null or zero Oid yields the generic
                // no-records text.
                resultado.Erro = new ErroSistema {
                    CodigoErro = "E000D",
                    Mensagem = new Erros.ObterMensagemErro().Executar("E000D", new() { { "%mensagem", filtros.Oid != null && filtros.Oid != 0 ? $"Documento de Origem a Pagar [{filtros.Oid}] não encontrada" : "Nenhum registro encontrado" } })
                };
            }

            return resultado;
        } catch (Exception ex) {
            return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<BuscarDocumentoDeOrigemPagarOutput>.Obter(ex, ex.Message); ;
        }
    }
}
