/*
 * Searches for representatives using the filters in RepresentanteInput. Executar validates the
 * filters, and when they pass it calls _ContinuarAposValidacoes with the filters and the database
 * context. Otherwise it returns an ERRO result with code E000A carrying the validation message.
 */
using System;
using Enterprise.Application.ContextoRepresentante.Inputs;
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Representante
{
    /// <summary>
    /// Caso de uso para pesquisar por objeto de destino
    /// </summary>
    public partial class PesquisarPorRepresentante
    {
        /// <summary>
        /// Método principal de execução do caso de uso
        /// </summary>
        /// <param name="filtros">Parâmetros esperados no input</param>
        public ResultadoOperacao<ListarRepresentanteOutput> Executar(RepresentanteInput filtros, EnterpriseDBContext dbContext)
        {
            // Validation and the search both run inside this try, so an exception from either
            // becomes a result.
            try
            {
                var resultadoValidacoes = _ExecutarValidacoes(filtros);
                // The database context is passed only to the continuation and is not used by
                // validation.
                return resultadoValidacoes.DadosValidos
                        ? _ContinuarAposValidacoes(filtros, dbContext)
                        : new ResultadoOperacao<ListarRepresentanteOutput>
                        {
                            Resultado = null,
                            Status = StatusOperacao.ERRO,
                            Erro = new ErroSistema
                            {
                                CodigoErro = "E000A",
                                Mensagem = new ObterMensagemErro().Executar("E000A", new System.Collections.Generic.Dictionary<string, string> { { "%mensagem", resultadoValidacoes.Mensagem } })
                            }
                        };
            }
            catch (Exception ex)
            {
                // Converts any caught exception into a ListarRepresentanteOutput result.
                return ObterResultadoOperacaoParaExcecao<ListarRepresentanteOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// Método para realizar as validações
        /// </summary>
        /// <param name="filtros">Parâmetros esperados no input</param>
        public ResultadoValidacao<RepresentanteInput> _ExecutarValidacoes(RepresentanteInput filtros) =>
            new PipelineValidacoes<RepresentanteInput>(filtros)
            .Adicionar(_ => filtros.Codrep.Length <= 5, "O filtro 'Codrep' deve ter no máximo 5 caracteres")
            .Executar();
    }
}
