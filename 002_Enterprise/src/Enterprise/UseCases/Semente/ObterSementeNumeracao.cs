/*
 * Hands out the next number of a counter kept per type and group in table SEMENTE. Executar
 * validates the input first. On success, _ContinuarAposValidacoes calls _AtualizarSemente, which
 * opens its own transaction on a fresh context and either increments the stored value and reads it
 * back, or creates the row starting at 1. A validation failure returns result 0 with status ERRO
 * and code E000A. Any exception is turned into a result by ObterResultadoOperacaoParaExcecao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Newtonsoft.Json.Linq;

namespace Enterprise.UseCases.Semente;

public class ObterSementeNumeracao
{
    public ResultadoOperacao<int> Executar(SementeInput dados, EnterpriseDBContext dbContext)
    {
        try
        {
            var resultadoValidacao = _ExecutarValidacoes(dados, dbContext); 
            var resultado = new ResultadoOperacao<int>();
            // The database is touched only when DadosValidos is true; otherwise the validation
            // message is placed into the E000A text through the %mensagem key.
            if (resultadoValidacao.DadosValidos == true)
            {
                resultado = _ContinuarAposValidacoes(dados, dbContext);
            }
            else
            {
                resultado.Resultado = 0;
                resultado.Status = StatusOperacao.ERRO;
                resultado.Erro = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                    {
                        {"%mensagem", resultadoValidacao.Mensagem}

                    })
                };
            }
            return resultado;
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<int>.Obter(ex);
        }
    }

    public Validacoes.ResultadoValidacao<SementeInput> _ExecutarValidacoes(SementeInput dados, EnterpriseDBContext dbContext)
    {
        // Both rules must hold: Tipo must not be null or whitespace, and OidGrupo must be at least
        // 7, so an OidGrupo of 6 or a Tipo of only spaces fails with the matching message.
        var pipeline = new PipelineValidacoes<SementeInput>(dados)
            .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Tipo), _ => "O Tipo da semente não pode ser vazio.", null)
            .Adicionar(_ => dados.OidGrupo >= 7, _ => "O OidGrupo deve ser maior ou igual a 7 (>= 7).", null);
        return pipeline.Executar();
    }

    private ResultadoOperacao<int> _ContinuarAposValidacoes(SementeInput dados, EnterpriseDBContext dbContext)
    {
        var numeroSemente = _AtualizarSemente(dados.Tipo, dados.OidGrupo, dbContext);
        var resultado = new ResultadoOperacao<int>
        {
            Resultado = numeroSemente,
            Status = StatusOperacao.SUCESSO,
            Erro = null
        };
        return resultado;
    }

    private int _AtualizarSemente(string tipo, int oidGrupo, EnterpriseDBContext dbContext)
    {
        var numeroSemente = 0;
        // The counter is changed on a context obtained through ObterNovo rather than on the
        // caller's context, and the context and its transaction are both disposed when the using
        // blocks end.
        using (var novoDbContext = dbContext.ObterNovo(false))
        {
            using (var transacao = novoDbContext.Database.BeginTransaction())
            {
                var parametros = new List<SqlParameter>();
                parametros.Add(new SqlParameter("@TipoSemente", tipo));
                parametros.Add(new SqlParameter("@OidGrupo", oidGrupo));

                // The single UPDATE statement lets the database add 1 to the current value and
                // returns the number of affected rows; for example, a stored 41 becomes 42, and
                // the row read back then yields 42.
                var resultado = novoDbContext.Database.ExecuteSqlRaw("UPDATE SEMENTE SET SEMENTE = SEMENTE + 1 WHERE TIPO = @TipoSemente AND GRUPO = @OidGrupo ", parametros);

                if (resultado > 0)
                {
                    numeroSemente = novoDbContext.Sementes.Where(x => x.Tipo == tipo && x.OidGrupo == oidGrupo).SingleOrDefault().NumeroSemente;
                }
                else
                {
                    // No row matched the type and group, so the counter starts at 1 and the new
                    // row stores that value.
                    numeroSemente = 1;
                    var novaSemente = new Enterprise.Models.Semente
                    {
                        Tipo = tipo,
                        OidGrupo = oidGrupo,
                        NumeroSemente = numeroSemente,
                        Ocorrencia = 0
                    };
                    novoDbContext.Add(novaSemente);
                    novoDbContext.SaveChanges();
                }
                // This commit covers both branches; without it, disposing the transaction would
                // discard the increment or the insert.
                transacao.Commit();
            }
        }
        return numeroSemente;
    }

}


public class SementeInput
{
    public string Tipo { get; set; }

    public int OidGrupo { get; set; }
}
