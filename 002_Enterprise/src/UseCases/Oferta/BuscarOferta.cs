/*
 * Returns the registration of a single offer by id, wrapped in a ResultadoOperacao. Executar
 * raises the command timeout and confirms through _ExecutarValidacoes that a Promocoes row with
 * that Oid exists. Only then does it call _ContinuarAposValidacoes to load the row. A failed check
 * yields an ERRO result with code E000A and no Resultado, and exceptions are converted into a
 * result rather than thrown.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Oferta.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Oferta
{
    /// <summary>
    /// Obtem o cadastro de uma oferta informada. Se não encontrar, retorna um erro.
    /// </summary>
    public class BuscarOferta
    {
        /// <summary>
        /// Obtem o cadastro de uma oferta informada.
        /// </summary>
        /// <param name="oidOferta">Identificador da oferta para realizar a busca</param>
        /// <param name="dbContext">Contexto de banco de dados.</param>
        /// <returns>Retorna dados da oferta informada.</returns>
        public ResultadoOperacao<DadosOfertaOutput> Executar(int oidOferta, EnterpriseDBContext dbContext)
        {
            try
            {
                // This is set before the existence query, so both database calls run with the
                // five-minute limit.
                dbContext.Database.SetCommandTimeout(TimeSpan.FromMinutes(5));

                ResultadoValidacao<int> resultadoValidacao = _ExecutarValidacoes(oidOferta, dbContext);

                ResultadoOperacao<DadosOfertaOutput> resultadoOperacao;

                if (resultadoValidacao.DadosValidos)
                {
                    resultadoOperacao = _ContinuarAposValidacoes(oidOferta, dbContext);
                }
                else
                {
                    resultadoOperacao = new ResultadoOperacao<DadosOfertaOutput>();
                    resultadoOperacao.Resultado = null;
                    // Resultado stays null on this path, so callers must check Status before
                    // reading it.
                    resultadoOperacao.Status = StatusOperacao.ERRO;
                    resultadoOperacao.Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> {
                                                                                                { "%mensagem", resultadoValidacao.Mensagem }
                                                                                            })
                    };
                }

                return resultadoOperacao;
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<DadosOfertaOutput>.Obter(ex);
            }
        }

        public ResultadoValidacao<int> _ExecutarValidacoes(int oidOferta, EnterpriseDBContext dbContext)
        {
            // The check uses Any, so it only tests existence; the entity itself is loaded
            // afterwards by a separate Find.
            return new PipelineValidacoes<int>(oidOferta)
            .Adicionar(_ => dbContext.Promocoes.Any(x => x.Oid == oidOferta), "Oferta não cadastrada")
            .Executar();
        }


        public ResultadoOperacao<DadosOfertaOutput> _ContinuarAposValidacoes(int codigoOferta, EnterpriseDBContext dbContext)
        {
            // Find takes the primary key, so codigoOferta holds the same value that Executar
            // passes as oidOferta. Find may answer from an entity the context already tracks
            // without querying the database.
            Promocao oferta = dbContext.Promocoes.Find(codigoOferta);

            return new ResultadoOperacao<DadosOfertaOutput>
            {
               
                Resultado = new DadosOfertaOutput
                {
                    Promocao = oferta
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }
}
