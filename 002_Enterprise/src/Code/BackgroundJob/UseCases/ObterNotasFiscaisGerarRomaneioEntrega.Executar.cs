/*
 * Checks the input and, if it passes, hands it with the database context and clock to
 * _ContinuarAposValidacoes, wrapping that value in a ResultadoOperacao success. A failed check
 * returns a failure carrying an ErroSistema with code E000A, and any exception becomes a failure
 * result.
 */
namespace Enterprise.UseCases.Expedicao
{
    using Enterprise.DB;
    using Enterprise.DTOs;
    using Enterprise.UseCases.Erros;
    using Enterprise.Utils;
    using Enterprise.Validacoes;
    using System;
    using System.Collections.Generic;
    using System.Text.Json;

    public partial class ObterNotasFiscaisGerarRomaneioEntrega : IObterNotasFiscaisGerarRomaneioEntrega
    {
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
        {
            try
            {
                // When this returns false it has always set erroSistema, so the null-forgiving use
                // below holds.
                bool dadosValidos = _ExecutarValidacoes(input, out ErroSistema? erroSistema);
                if (!dadosValidos)
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema!);
                }

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, obterDataHoraBD));
            }
            catch (Exception ex)
            {
                // Exceptions from validation or the continuation step become a failure result
                // instead of propagating.
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
        {
            // The only rule is a non-null input; its message fills the %mensagem placeholder of
            // error E000A.
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                                            .Adicionar(p => p != null, "Dados de entrada inválidos.")
                                            .Executar();
            if (!resultadoValidacao.DadosValidos)
            {
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A",
                                                                new Dictionary<string, string>
                                                                {
                                                                    { "%mensagem", resultadoValidacao.Mensagem }
                                                                })
                };
                return false;
            }

            // The out parameter must be assigned on every path, so success sets it to null.
            erroSistema = null;
            return true;
        }
    }
}
