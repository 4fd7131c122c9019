/*
 * Returns the sort options a report offers by validating the report code and then asking that
 * report's dataset object. _ContinuarAposValidacao runs only if _ExecutarValidacoes passes. It
 * maps the code to a class and namespace, creates an instance by name and invokes its
 * ObterOpcoesOrdenacao method with no arguments. Exceptions thrown along the way are caught in
 * Executar and returned as an error result.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.UseCases.CentralDeRelatorios.common;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using System;
using System.Collections.Generic;
using Enterprise.Datasets.Lib;

namespace Enterprise.UseCases.CentralDeRelatorios;


public class ListarOpcoesOrdenacaoRelatorio
{
    public ResultadoOperacao<List<OrdemRelatorioOutput>> Executar(string codigoRelatorio, EnterpriseDBContext dbContext)
    {
        try
        {
            var validacoes = _ExecutarValidacoes(codigoRelatorio, dbContext);

            if (!validacoes.DadosValidos)
            {
                // On a failed validation, the list is null and a single E000A error embeds the
                // pipeline's message.
                return new ResultadoOperacao<List<OrdemRelatorioOutput>>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", validacoes.Mensagem } })
                    }
                };
            }

            var continuarAposValidacao = _ContinuarAposValidacao(codigoRelatorio, dbContext);

            return continuarAposValidacao;
        }
        catch (Exception e)
        {
            return ObterResultadoOperacaoParaExcecao<List<OrdemRelatorioOutput>>.Obter(e);
        }
    }
    private ResultadoValidacao<string> _ExecutarValidacoes(string codigoRelatorio, EnterpriseDBContext dbContext)
    {
        // IsNullOrEmpty lets a whitespace-only code pass the first rule, so
        // ValidarCodigoModeloRelatorio decides whether it is valid.
        var pipeline = new PipelineValidacoes<string>(codigoRelatorio)
            .Adicionar(_ => !string.IsNullOrEmpty(codigoRelatorio), _ => "Código do relatório não informado.")
            .Adicionar(_ => new ValidarCodigoModeloRelatorio().Executar(codigoRelatorio, dbContext), _ => "Código do relatório inválido.");

        return pipeline.Executar();
    }

    private ResultadoOperacao<List<OrdemRelatorioOutput>> _ContinuarAposValidacao(string codigoRelatorio, EnterpriseDBContext dbContext)
    {

        var (NomeClasse, NomeNamespace) = Enterprise.Datasets.Lib.Utils.ObterClasseENamespacePorCodigoRelatorio(codigoRelatorio, null);

        if (string.IsNullOrWhiteSpace(NomeClasse))
        {
            throw new Exception($"Classe do Dataset de código {codigoRelatorio} não foi encontrada.");
        }

        var dataset = Enterprise.Datasets.Lib.Utils.CriarObjetoPorNome(NomeClasse, NomeNamespace, null, null, null);

        if (dataset is null)
        {
            throw new Exception($"Não foi possível criar objeto do Dataset {NomeClasse}.");
        }

        // The method is found by its name string, so renaming it in a dataset breaks this only at
        // run time. A result of another type fails the cast and is reported by the catch in
        // Executar.
        return (ResultadoOperacao<List<OrdemRelatorioOutput>>)Enterprise.Datasets.Lib.Utils.ExecutarMetodo(dataset, "ObterOpcoesOrdenacao", Array.Empty<object>());
    }
}
