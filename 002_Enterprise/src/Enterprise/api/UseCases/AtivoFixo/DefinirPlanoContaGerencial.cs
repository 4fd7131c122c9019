/*
 * Looks up the management chart of accounts configured for a branch. Executar validates the input,
 * then reads the PLANO_GERENCIAL_ATIVO parameter for the branch oid through ObterParametros and
 * parses it as an int. When that number is above 7, it loads the chart's oid and trimmed name.
 * Validation failures become an E000A error, and exceptions are turned into a failed
 * ResultadoOperacao by ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Exceptions;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.AtivoFixo;

public interface IDefinirPlanoContaGerencial
{
    ResultadoOperacao<DefinirPlanoContaGerencial.Output> Executar(DefinirPlanoContaGerencial.Input input, EnterpriseDBContext dbContext);
}

public class DefinirPlanoContaGerencial : IDefinirPlanoContaGerencial
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
    {
        try
        {
            // Validation runs before any database access, so on failure the built error is
            // returned without touching dbContext.
            if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema);
            }

            Output output = _ContinuarAposValidacoes(input, dbContext);

            return ResultadoOperacao<Output>.Sucesso(output);
        }
        catch (Exception excecao)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
        }
    }

    private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
    {
        var resultadoValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(
                p => p is not null,
                "Dados de entrada inválidos."
            )
            .Adicionar(
                p => p.FilialOid > 7,
                "O OID da filial deve ser maior que 7."
            )
            .Executar();

        if (!resultadoValidacao.DadosValidos)
        {
            // The pipeline's message fills the %mensagem placeholder of the E000A template.
            erroSistema = new ErroSistema()
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar(
                    "E000A",
                    new Dictionary<string, string>
                    {
                        ["%mensagem"] = resultadoValidacao.Mensagem,
                    }
                )
            };

            return false;
        }

        erroSistema = null;
        return true;
    }

    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        int planoContasOid = _ObterParametroPlanoGerencial(input.FilialOid, dbContext);
        // A missing or non-numeric parameter comes back as 7, which fails this test, so Executar
        // reports success with a null Output.
        if (planoContasOid > 7)
        {
            // FirstOrDefault yields null when the parsed oid names no chart, which is again a
            // successful null result; TrimEnd drops trailing padding from the stored name.
            var planoDeContas = dbContext.PlanosDeContas
                .Where(p => p.Oid == planoContasOid)
                .Select(p => new Output { Oid = p.Oid, Nome = p.Nome.TrimEnd() })
                .FirstOrDefault();

            return planoDeContas;
        }

        return null;
    }

    private static int _ObterParametroPlanoGerencial(int filialOid, EnterpriseDBContext dbContext)
    {
        var obterParametroInput = new ObterParametroInput()
        {
            NomeInterno = "PLANO_GERENCIAL_ATIVO",
            OidItem = filialOid,
        };

        var obterParametroOutput = new ObterParametros().Executar(
            obterParametroInput,
            dbContext,
            true
        )
        .RBang();

        var valorBuscado = obterParametroOutput?.Valor;
        // For example, a parameter value of "15" parses to 15 and is returned, while null or "abc"
        // falls through to the 7 below.
        if (valorBuscado is not null && int.TryParse(valorBuscado, out int oid))
        {
            return oid;
        }

        return 7;
    }

    public record Input
    {
        public int FilialOid { get; set; }
    }

    public record Output
    {
        public int Oid { get; set; }
        public string Nome { get; set; }
    }
}
