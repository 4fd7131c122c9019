using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CalcularPreco;

/// <summary>
/// Efetua a leitura da composição de preço de uma pesquisa de preço.
/// </summary>
public class CarregarComposicaoPorPesquisa : ICarregarComposicaoPorPesquisa
{
    /// <summary>
    /// Efetua a leitura da composição de preço de uma pesquisa de preço.
    /// </summary>
    /// <param name="dados"></param>
    /// <param name="dbContext"></param>
    /// <returns></returns>
    public ResultadoOperacao<CarregarComposicaoPorPesquisaOutput> Executar(CarregarComposicaoPorPesquisaInput dados, EnterpriseDBContext dbContext)
    {
        // Any exception, including database failures, is returned as an error result rather than
        // thrown to the caller.
        try
        {
            //Executa as validações no início do método.
            ResultadoValidacao<CarregarComposicaoPorPesquisaInput> validacoes = _ExecutarValidacoes(dados);
            //Se as validações forem inválidas, retorna um erro de validação.
            return !validacoes.DadosValidos ? ResultadoOperacao<CarregarComposicaoPorPesquisaOutput>.ErroValidacao(validacoes.Mensagem) : _ContinuarAposValidacoes(dados, dbContext);
        }
        catch (Exception e)
        {
            //Retorna um erro de exceção.
            return ObterResultadoOperacaoParaExcecao<CarregarComposicaoPorPesquisaOutput>.Obter(e);
        }
    }

    /// <summary>
    /// Executa as validações de entrada.
    /// </summary>
    /// <param name="dados"></param>
    /// <returns></returns>
    private static ResultadoValidacao<CarregarComposicaoPorPesquisaInput> _ExecutarValidacoes(CarregarComposicaoPorPesquisaInput dados)
    {
        // An OidPesquisa of 7 or less is rejected before the database is touched.
        return new PipelineValidacoes<CarregarComposicaoPorPesquisaInput>(dados)

               //O OidPesquisa deve ser maior que 7.
               .Adicionar(d => d.OidPesquisa > 7, "OidPesquisa deve ser maior que 7.")

               //Executa o pipeline de validações.
               .Executar();
    }

    /// <summary>
    /// Continua o processamento caso as validações de entrada tenham sido bem sucedidas.
    /// </summary>
    /// <param name="dados"></param>
    /// <param name="dbContext"></param>
    /// <returns></returns>
    private static ResultadoOperacao<CarregarComposicaoPorPesquisaOutput> _ContinuarAposValidacoes(CarregarComposicaoPorPesquisaInput dados, EnterpriseDBContext dbContext)
    {
        // If the pesquisa has no composition rows, the result is SUCESSO with an empty Composicoes
        // list.
        var composicoes = dbContext.Composicoes.Where(c => c.OidPesquisa == dados.OidPesquisa)
                                               .Select(c => new
                                                            {
                                                                c.OidTipoPesquisa,
                                                                c.Valor,
                                                                OidTipoCalculo = c.OidTipoCalculo
                                                            })
                                               .ToList();

        // These ids must match the literals passed to obterIndicador below. An id used there but
        // missing here always yields "N".
        int[] rdefinicoes =
        {
            38245, 38844, 41408, 38843
        };
        // Distinct keeps the id list short when several composition lines share the same
        // OidTipoPesquisa.
        int[] oidsTp = composicoes.Select(l => l.OidTipoPesquisa)
                                  .Distinct()
                                  .ToArray();

        // Loads the additional data for every item in one query, so the loop below filters in
        // memory instead of querying once per line.
        var aditivos = dbContext.Aditivos.Where(a => oidsTp.Contains(a.ItemOid) && rdefinicoes.Contains(a.DadoAdicionalOid))
                                .Select(a => new
                                             {
                                                 a.ItemOid,
                                                 a.DadoAdicionalOid,
                                                 a.ValorTexto
                                             })
                                .ToList();

        var itensComposicao = new List<ItemComposicao>();
        foreach (var linha in composicoes)
        {
            // PercBaseCalcIpi is not read from the database; every line starts at 1.
            itensComposicao.Add(new ItemComposicao
                                {
                                    OidTipoPesquisa = linha.OidTipoPesquisa,
                                    Valor = linha.Valor,
                                    OidCalculo = linha.OidTipoCalculo,
                                    PercBaseCalcIpi = 1,

                                    FreteNaoInclusoImportacao = obterIndicador(38245),
                                    FreteNaoIncluso = obterIndicador(38844),
                                    SomarStSobreFreteNaoIncluso = obterIndicador(41408),
                                    RecuperaPisCofins = obterIndicador(38843)
                                });

            string obterIndicador(int rdefinicao)
            {
                // Only a trimmed, case-insensitive "S" gives "S". A missing row, null text or any
                // other value gives "N". If several rows match, the first one in the list wins.
                return (aditivos.FirstOrDefault(a => a.ItemOid == linha.OidTipoPesquisa && a.DadoAdicionalOid == rdefinicao)?.ValorTexto?.Trim().ToUpper() == "S") ? "S" : "N";
            }
        }

        var ret = new ResultadoOperacao<CarregarComposicaoPorPesquisaOutput>
                  {
                      Status = StatusOperacao.SUCESSO,
                      Resultado = new CarregarComposicaoPorPesquisaOutput
                                  {
                                      Composicoes = itensComposicao
                                  }
                  };

        return ret;
    }
}
