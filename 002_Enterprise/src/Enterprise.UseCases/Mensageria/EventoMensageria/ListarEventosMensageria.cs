/*
 * Lists messaging events as read-only projections ordered by Id, optionally filtered by exact
 * name. Executar checks that a non-blank name matches at least one event and then runs the query.
 * There is no transaction, and any exception is mapped by ObterResultadoOperacaoParaExcecao into
 * the result instead of being thrown.
 */
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria.EventoMensageria;

public class ListarEventosMensageria
{
    public ResultadoOperacao<List<ListarEventosMensageriaOutput>> Executar(
        string? nome,
        EnterpriseDBContext dbContext)
    {
        try
        {
            ResultadoValidacao<string?> validacoes = _ExecutarValidacoes(nome, dbContext);

            ResultadoOperacao<List<ListarEventosMensageriaOutput>> resultado;

            if (validacoes.DadosValidos)
            {
                resultado = _ContinuarAposValidacao(nome, dbContext);
            }
            else
            {
                resultado = new ResultadoOperacao<List<ListarEventosMensageriaOutput>>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                        {
                            { "%mensagem", validacoes.Mensagem }
                        })
                    }
                };
            }

            return resultado;
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<List<ListarEventosMensageriaOutput>>.Obter(ex);
        }
    }

    public ResultadoValidacao<string?> _ExecutarValidacoes(
        string? nome,
        EnterpriseDBContext dbContext)
    {
        // A null or whitespace name short-circuits to true, so an empty filter lists everything.
        // Otherwise an exact Nome match must exist, and a name with no events is reported as an
        // error rather than an empty list.
        bool eventoExiste = string.IsNullOrWhiteSpace(nome) ||
                            dbContext.EventosMensagerias
                                .AsNoTracking()
                                .Any(e => e.Nome == nome);

        PipelineValidacoes<string?> validacoes = new(nome);

        validacoes = validacoes
            .Adicionar(_ => eventoExiste,
                _ => $"Evento [{nome}] não cadastrado.");

        return validacoes.Executar();
    }

    public ResultadoOperacao<List<ListarEventosMensageriaOutput>> _ContinuarAposValidacao(
        string? nome,
        EnterpriseDBContext dbContext)
    {
        // AsNoTracking is used because the rows are only read. The filter, OrderBy and projection
        // are composed on the IQueryable and run as one query at ToList.
        IQueryable<Models.EventoMensageria> resultado = dbContext
            .EventosMensagerias
            .AsNoTracking();

        // Uses the same blank test as the validation, so a whitespace-only name lists every event
        // instead of matching Nome literally.
        if (string.IsNullOrWhiteSpace(nome) is false)
        {
            resultado = resultado.Where(e => e.Nome == nome);
        }

        // The projection runs inside the query, selecting only the mapped columns into the output
        // type.
        var saida = new ResultadoOperacao<List<ListarEventosMensageriaOutput>>
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = resultado
                .OrderBy(e => e.Id)
                .Select(e => new ListarEventosMensageriaOutput
                {
                    Id = e.Id,
                    NomeInterno = e.NomeInterno,
                    Nome = e.Nome,
                    EnviarEmail = e.EnviarEmail,
                    EnviarWhatsapp = e.EnviarWhatsapp,
                    Interno = e.Interno,
                    Ativo = e.Ativo,
                    HoraSilencioInicio = e.HoraSilencioInicio,
                    HoraSilencioFim = e.HoraSilencioFim,
                    MaximoTentativas = e.MaximoTentativas,
                    OidUsuario = e.OidUsuario,
                    CriadoEm = e.CriadoEm,
                    AtualizadoEm = e.AtualizadoEm
                })
                .ToList(),
            Erro = null
        };

        return saida;
    }
}
