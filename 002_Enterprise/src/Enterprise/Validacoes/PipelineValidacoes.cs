/*
 * Collects validation steps fluently and runs them in insertion order in Executar, folding over a
 * result that starts valid and carries Dados. Once a step fails, every later step is still visited
 * but returns that failed result unchanged without running its functions. A step without a
 * predicate is message-only: a non-empty message from it counts as a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Validacoes
{
    public class PipelineValidacoes<T>
    {
        /// <summary>
        /// Dados is read when Executar runs, so setting it after adding steps still changes what
        /// they check.
        /// </summary>
        public PipelineValidacoes(T Dados = default(T))
        {
            this.Dados = Dados;
            Validacoes = new List<DadosValidacao<T>>();
        }

        public T Dados { get; set; } // Variável temporária que guarda os dados para as validações.
        public List<DadosValidacao<T>> Validacoes { get; set; }

        public PipelineValidacoes<T> Adicionar(Func<T, bool> validacaoFn, string mensagem, string codigoErro = null)
        {
            // Wraps the fixed message in a function that ignores the data.
            return Adicionar(validacaoFn, (T Dados) => mensagem, codigoErro);
        }

        public PipelineValidacoes<T> Adicionar(Func<T, string> mensagemFn)
        {
            // Adds a message-only step; mensagemFn should return null or empty to let the data
            // pass.
            return Adicionar(validacaoFn: null, mensagemFn, codigoErro: null);
        }

        public PipelineValidacoes<T> Adicionar(Func<T, bool> validacaoFn, Func<T, string> mensagemFn, string codigoErro = null)
        {
            Validacoes.Add(new DadosValidacao<T>
            {
                ValidacaoFn = validacaoFn,
                MensagemFn = mensagemFn,
                CodigoErro = codigoErro
            });


            // Returning this lets calls chain, e.g. new
            // PipelineValidacoes<X>(x).Adicionar(...).Adicionar(...).Executar().
            return this;
        }

        public ResultadoValidacao<T> Executar()
        {
            return Validacoes.Aggregate(
                seed: new ResultadoValidacao<T>
                {
                    DadosValidos = true,
                    Mensagem = null,
                    Dados = Dados,
                },

                func: (ResultadoValidacao<T> resultadoValidacao, DadosValidacao<T> validacaoAtual) =>
                {
                    if (!resultadoValidacao.DadosValidos) // Se uma das validações tiver resultado inválido para a execução.
                    {
                        return resultadoValidacao;
                    }

                    if (validacaoAtual.ValidacaoFn == null)
                    {
                        // Here the message function doubles as the check, so it runs even when the
                        // data turn out valid.
                        var strValidacaoFn = validacaoAtual.MensagemFn(resultadoValidacao.Dados);

                        if (!string.IsNullOrEmpty(strValidacaoFn))
                        {
                            return new ResultadoValidacao<T>
                            {
                                // Caso temos uma mensagem não vazia, já interrompe o processamento da pipeline.
                                DadosValidos = false,
                                Mensagem = strValidacaoFn,
                                Dados = Dados,
                            };
                        }      

                        return resultadoValidacao;
                    }

                    var resultadoValidacaoFn = validacaoAtual.ValidacaoFn(resultadoValidacao.Dados);

                    if (!resultadoValidacaoFn)
                    {
                        // Only predicate steps copy CodigoErro; a failed message-only step leaves
                        // it null. The message is built only after the predicate returns false.
                        return new ResultadoValidacao<T> // Caso seja inválido apenas a retorna.
                        {
                            DadosValidos = false,
                            Mensagem = validacaoAtual.MensagemFn(resultadoValidacao.Dados),
                            Dados = Dados,
                            CodigoErro = validacaoAtual.CodigoErro
                        };
                    }


                    return resultadoValidacao;
                }
            );
        }
    }
}
