/*
 * Checks the new prices for a Pesquisa, loads that row through the EF context, overwrites its five
 * price columns and saves. Executar runs _ExecutarValidacoes first and calls
 * _ContinuarAposValidacoes only when every rule passes. An exception in either step is turned into
 * a failed ResultadoOperacao by the shared Utils helper.
 */
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases;

namespace Enterprise.UseCases.CalcularPreco
{
    public interface IAtualizarPesquisa
    {
        ResultadoOperacao<AtualizarPesquisaOutput> Executar(AtualizarPesquisaInput dados, DB.EnterpriseDBContext dbContext);
    }

    public class AtualizarPesquisa : IAtualizarPesquisa
    {
        public ResultadoOperacao<AtualizarPesquisaOutput> Executar(AtualizarPesquisaInput dados, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                ResultadoValidacao<AtualizarPesquisaInput> validacoes = _ExecutarValidacoes(dados);

                if (!validacoes.DadosValidos)
                    return ResultadoOperacao<AtualizarPesquisaOutput>.ErroValidacao(validacoes.Mensagem);

                return _ContinuarAposValidacoes(dados, dbContext);
            }
            catch (Exception excecao)
            {
                return Utils.ObterResultadoOperacaoParaExcecao<AtualizarPesquisaOutput>.Obter(excecao);
            }
        }

        private static ResultadoValidacao<AtualizarPesquisaInput> _ExecutarValidacoes(AtualizarPesquisaInput dados)
        {
            // OidPesquisa must be above 7, and each price may be zero but not negative; a failing
            // rule returns a validation error before the database is touched.
            return new PipelineValidacoes<AtualizarPesquisaInput>(dados)
                .Adicionar(d => d.OidPesquisa > 7, "OidPesquisa deve ser maior que 7.")
                .Adicionar(d => d.PrecoInicial >= 0, "PrecoInicial não pode ser negativo.")
                .Adicionar(d => d.PrecoNFCompra >= 0, "PrecoNFCompra não pode ser negativo.")
                .Adicionar(d => d.PrecoCusto >= 0, "PrecoCusto não pode ser negativo.")
                .Adicionar(d => d.PrecoMargemZero >= 0, "PrecoMargemZero não pode ser negativo.")
                .Adicionar(d => d.PrecoVenda >= 0, "PrecoVenda não pode ser negativo.")
                .Executar();
        }

        private static ResultadoOperacao<AtualizarPesquisaOutput> _ContinuarAposValidacoes(AtualizarPesquisaInput dados, DB.EnterpriseDBContext dbContext)
        {
            var output = new AtualizarPesquisaOutput();

            var pesquisa = dbContext.Pesquisas
                .FirstOrDefault(p => p.Oid == dados.OidPesquisa && p.Oid != 7);

            // A missing row returns an error result and nothing is saved.
            if (pesquisa == null)
            {
                return new ResultadoOperacao<AtualizarPesquisaOutput>
                {
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema { CodigoErro = "E0000", Mensagem = $"Pesquisa com OID {dados.OidPesquisa} não encontrada." }
                };
            }

            // PrecoInicial goes to ValorFornecedor and PrecoNFCompra goes to ValorCompra; the
            // other three prices go to the columns with matching names.
            pesquisa.ValorFornecedor = dados.PrecoInicial;
            pesquisa.ValorCompra = dados.PrecoNFCompra;
            pesquisa.ValorCusto = dados.PrecoCusto;
            pesquisa.ValorMargemZero = dados.PrecoMargemZero;
            pesquisa.ValorVenda = dados.PrecoVenda;

            // Only this call writes the tracked changes; if it throws, the catch in Executar
            // converts the exception and Atualizado is never set.
            dbContext.SaveChanges();

            output.Atualizado = true;

            return new ResultadoOperacao<AtualizarPesquisaOutput> { Status = StatusOperacao.SUCESSO, Resultado = output };
        }
    }

}
