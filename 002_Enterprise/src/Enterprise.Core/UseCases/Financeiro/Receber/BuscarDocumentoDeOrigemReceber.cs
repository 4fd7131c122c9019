/*
 * Searches documentos de origem a receber through _ObterNoBanco and maps the outcome onto a new
 * ResultadoOperacao whose Resultado and Erro start null. A query error passes through, a non-empty
 * DocumentoDeOrigemReceber list becomes success, and anything else is reported as E000D.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Financeiro.Contratos;
using Enterprise.UseCases.Financeiro.Conversores;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Enterprise.Logging;

namespace Enterprise.UseCases.Financeiro.Receber;

public partial class BuscarDocumentoDeOrigemReceber
{
    public ResultadoOperacao<BuscarDocumentoDeOrigemReceberOutput> Executar(BuscarDocumentoDeOrigemReceberInput filtros, int? pagina, int? tamanhoPagina, Web.UsuarioLogado usuario, EnterpriseDBContext dbContext)
    {
        try
        {
            ResultadoOperacao<BuscarDocumentoDeOrigemReceberOutput> outputPadrao = new ResultadoOperacao<BuscarDocumentoDeOrigemReceberOutput>
            {
                Resultado = null,
                Erro = null
            };

            var resultadoBanco = _ObterNoBanco(filtros, pagina, tamanhoPagina, usuario, dbContext);
            

            // Query errors keep their original Erro, so the caller sees the real cause.
            if (resultadoBanco.Status == StatusOperacao.ERRO)
            {
                outputPadrao.Status = StatusOperacao.ERRO;
                outputPadrao.Erro = resultadoBanco.Erro;
            }
            else if (resultadoBanco != null && resultadoBanco.Resultado?.DocumentoDeOrigemReceber?.Count > 0)
            {
                // A null Resultado or list makes the ?. chain yield null, and null > 0 is false,
                // so those cases reach not-found.
                outputPadrao.Resultado = resultadoBanco.Resultado;
                outputPadrao.Status = StatusOperacao.SUCESSO;
            }
            else
            {
                outputPadrao.Status = StatusOperacao.ERRO;

                // Oid 7 yields Documento de Origem a Receber [7] não encontrado; a null or 0 Oid
                // yields the generic message.
                outputPadrao.Erro = new ErroSistema
                {
                    CodigoErro = "E000D",
                    Mensagem = new ObterMensagemErro().Executar("E000D", new Dictionary<string, string>() {
                        { "%mensagem", (filtros.Oid != null && filtros.Oid != 0) ? $"Documento de Origem a Receber [{filtros.Oid}] não encontrado" : "Nenhum registro encontrado" }
                    })
                };
            }

            return outputPadrao;
        }
        catch (Exception e)
        {
            // Any exception from the query or from building the result is returned as a
            // ResultadoOperacao, not rethrown.
            return ObterResultadoOperacaoParaExcecao<BuscarDocumentoDeOrigemReceberOutput>.Obter(e, e.Message);
        }
        
    }
}
