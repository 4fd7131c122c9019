/*
 * Confirms that a branch code equals the default branch of the checkout cash register linked to
 * it, by chaining two other use cases. ObterCaixaCheckoutFilial turns the code into a result
 * carrying CaixaOid, and ObterFilialPadraoDoCaixa turns that Oid into the register's default
 * branch. The last check compares that branch's CodigoFilial with the input. Executar returns true
 * with SUCESSO only when validation reports DadosValidos, and otherwise returns an ERRO result
 * with code E000A.
 */
using System;
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Caixa
{
    public class VerificarCaixaCheckoutFilial
    {
        public ResultadoOperacao<bool> Executar(string codigoFilial, EnterpriseDBContext dbContext)
        {
            try
            {
                var validacoes = _ExecutarValidacoes(codigoFilial, dbContext);
                if (validacoes.DadosValidos)
                {
                    return _ContinuarAposValidacoes(codigoFilial, dbContext);
                }
                else
                {
                    var erro = new ResultadoOperacao<bool>();

                    erro.Resultado = default!;
                    erro.Status = StatusOperacao.ERRO;
                    erro.Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", validacoes.Mensagem } })
                    };

                    return erro;
                }
                
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }
        }

        public ResultadoValidacao<string> _ExecutarValidacoes(string codigoFilial, EnterpriseDBContext dbContext)
        {
            // The lambdas ignore the pipeline argument and capture codigoFilial, so each step
            // calls the Memoize-wrapped fields again with the same arguments. Later steps read
            // Resultado.CaixaOid and Resultado.CodigoFilial and rely on the earlier
            // ValidarResultadoOperacao checks; a null Resultado reaching them would throw and be
            // mapped by Executar's catch. The message delegates surface the nested result's own
            // Erro.Mensagem.
            return new PipelineValidacoes<string>(codigoFilial)
            .Adicionar(
                (_) => ValidarResultadoOperacao.Executar(_ObterCaixaCheckOutFilial((codigoFilial, dbContext))),
                (_) => _ObterCaixaCheckOutFilial((codigoFilial, dbContext)).Erro.Mensagem
            )
            .Adicionar(
                (_) => ValidarResultadoOperacao.Executar(_ObterFilialPadraoCaixaCheckout((_ObterCaixaCheckOutFilial((codigoFilial, dbContext)).Resultado.CaixaOid, dbContext))),
                (_) => _ObterFilialPadraoCaixaCheckout((_ObterCaixaCheckOutFilial((codigoFilial, dbContext)).Resultado.CaixaOid, dbContext)).Erro.Mensagem
            )
            .Adicionar(
                (_) => _ObterFilialPadraoCaixaCheckout((_ObterCaixaCheckOutFilial((codigoFilial, dbContext)).Resultado.CaixaOid, dbContext)).Resultado.CodigoFilial == codigoFilial,
                $"Filial padrão do usuário ({codigoFilial}) é diferente da filial do caixa associado a este usuário. Favor Verificar."
            )
            .Executar();
        }

        /// <summary>
        /// Resultado here is always true: a branch mismatch never returns false, only an ERRO
        /// result from Executar.
        /// </summary>
        public ResultadoOperacao<bool> _ContinuarAposValidacoes(string codigoFilial, EnterpriseDBContext dbContext)
        {
            return new ResultadoOperacao<bool>()
            {
                Erro = default!,
                Status = StatusOperacao.SUCESSO,
                Resultado = true
            };
        }

        private Func<(string codigoFilial, EnterpriseDBContext dbContext), ResultadoOperacao<ObterCaixaCheckoutFilialOutput>> _ObterCaixaCheckOutFilial = new MemoizeOneArgument<
            (string codigoFilial, EnterpriseDBContext dbContext), ResultadoOperacao<ObterCaixaCheckoutFilialOutput>>(
                (input) =>
                {
                    return new ObterCaixaCheckoutFilial().Executar(input.codigoFilial, input.dbContext);
                }).Memoize();
        private Func<(int oidCaixa, EnterpriseDBContext dbContext), ResultadoOperacao<ObterFiliaPadraoDoCaixaOutPut>> _ObterFilialPadraoCaixaCheckout = new MemoizeOneArgument<
            (int oidCaixa, EnterpriseDBContext dbContext), ResultadoOperacao<ObterFiliaPadraoDoCaixaOutPut>>(
                (input) =>
                {
                    // A new ObterFilialPadraoDoCaixa is built per call, so its Memoize-wrapped
                    // fields are fresh each time. Its Executar catches every exception, so a
                    // database failure there arrives here as an error result rather than an
                    // exception.
                    return new ObterFilialPadraoDoCaixa().Executar(input.oidCaixa, input.dbContext);
                }).Memoize();

    }
}
