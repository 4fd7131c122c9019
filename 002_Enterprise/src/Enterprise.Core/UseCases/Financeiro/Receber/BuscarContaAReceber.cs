/*
 * Runs a conta a receber search through _ObterNoBanco and reduces the outcome to one
 * ResultadoOperacao: the query's own error, a success carrying the rows, or error E000D when
 * nothing matched.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Financeiro.Contratos;
using Enterprise.UseCases.Financeiro.Conversores;
using Microsoft.EntityFrameworkCore;
using Enterprise.Utils;
using Enterprise.Logging;

namespace Enterprise.UseCases.Financeiro.Receber;

public partial class BuscarContaAReceber
{
    public ResultadoOperacao<BuscarContaAReceberOutput> Executar(BuscarContaAReceberInput filtros, int? pagina, int? tamanhoPagina, Web.UsuarioLogado usuario, EnterpriseDBContext dbContext)
    {
        try
        {
            ResultadoOperacao<BuscarContaAReceberOutput> outputPadrao = new ResultadoOperacao<BuscarContaAReceberOutput>
            {
                Resultado = null,
                Erro = null
            };

            var resultadoBanco = _ObterNoBanco(filtros, pagina, tamanhoPagina, usuario, dbContext);

            // A database error is forwarded with its own Erro and is not replaced by the not-found
            // message.
            if (resultadoBanco.Status == StatusOperacao.ERRO)
            {
                outputPadrao.Status = StatusOperacao.ERRO;
                outputPadrao.Erro = resultadoBanco.Erro;
            }
            else if (resultadoBanco != null && resultadoBanco.Resultado?.ContasAReceber?.Count > 0)
            {
                // Only a non-empty list counts as success; a null result, a null list or zero rows
                // fall through to not-found.
                outputPadrao.Resultado = resultadoBanco.Resultado;
                outputPadrao.Status = StatusOperacao.SUCESSO;
            }
            else
            {
                outputPadrao.Status = StatusOperacao.ERRO;

                // With Oid 42 the message reads Conta a Receber [42] não encontrada; a null or
                // zero Oid gives Nenhum registro encontrado.
                outputPadrao.Erro = new ErroSistema
                {
                    CodigoErro = "E000D",
                    Mensagem = new ObterMensagemErro().Executar("E000D", new Dictionary<string, string>() { { "%mensagem", (filtros.Oid != null && filtros.Oid != 0) ? $"Conta a Receber [{filtros.Oid}] não encontrada" : "Nenhum registro encontrado" } })
                };
            }

            return outputPadrao;
        }
        catch (Exception e)
        {
            // Exceptions are turned into a result built from the exception and its message instead
            // of propagating.
            return ObterResultadoOperacaoParaExcecao<BuscarContaAReceberOutput>.Obter(e, e.Message);
        }
        
    }
}
