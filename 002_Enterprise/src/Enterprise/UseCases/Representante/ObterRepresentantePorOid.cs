using System;
using System.Linq;
using Enterprise.Application.ContextoRepresentante.Inputs;
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Representante
{
    /// <summary>
    /// Caso de uso que obtém dados do representante  com o Oid informado
    /// </summary>
    public partial class ObterRepresentantePorOid
    {
        /// <summary>
        /// Método principal de execução do caso de uso
        /// </summary>
        /// 
        /// <param name="oid">Parâmetro esperado => Oid</param>
        public ResultadoOperacao<RepresentanteOidOutput> Executar(int oid, EnterpriseDBContext dbContext)
        {
            // Any exception, including one from the query, becomes a failed result through
            // ObterResultadoOperacaoParaExcecao.
            try
            {
                // The Oid must be greater than 0 and different from 7.
                var resultadoValidacoes = _ExecutarValidacoes(oid);
                // Invalid input yields error E000A, with the pipeline message in %mensagem. Valid
                // input goes to the query, which can still return its own not-found error.
                return resultadoValidacoes.DadosValidos
                        ? _ContinuarAposValidacoes(oid, dbContext)
                        : new ResultadoOperacao<RepresentanteOidOutput>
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
                return ObterResultadoOperacaoParaExcecao<RepresentanteOidOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// Método responsável por executar as validações do caso de uso
        /// </summary>
        /// 
        /// <param name="oid">Parâmetro esperado => Oid</param>
        public ResultadoValidacao<int> _ExecutarValidacoes(int oid) =>
            new PipelineValidacoes<int>(oid)
            .Adicionar(_ => oid > 0 && oid != 7, "O 'Oid' deve ser maior que 0 e diferente de 7")
            .Adicionar(_ => oid.ToString().Length <= 10, "O 'Oid' deve ter no máximo 10 caracteres")
            .Adicionar(_ => oid.ToString().All(char.IsDigit), "O 'Oid' deve ser do tipo número e válido")
            .Executar();

        
    }
}
