/*
 * Follows the same Fox bridge shape as the mix save, here for saving product and branch settings
 * on selling without available quantity. The itens array is converted into InputItem rows,
 * combined with the user and system identifiers, and executed inside a per-call database context.
 * Unlike the mix save, the use case also receives an ObterDadosUsuario instance. The result
 * collapses to a boolean that is true only for a successful run that saved.
 */
using System;
using System.Linq;
using Enterprise.Fox.UseCases;
using Enterprise.UseCases;
using Enterprise.UseCases.Produto;
using Enterprise.UseCases.Usuario;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;


namespace Enterprise.Fox.UseCases.Produto
{
    public class SalvarConfiguracaoFilialProdutoSemQuantidadeDisponivel
    {
        public ResultadoOperacaoFox Executar(ref Object itens
                                            , int usuarioOid, string sistema, string opcaoSistema, string versaoSistema
                                            , bool testeUnitario)
        {
            ResultadoOperacaoFox ret;


            try
            {
                using (EnterpriseDBContext dbc = new ObterDBContext().Obter(testeUnitario))
                {
                    var caso = new Enterprise.UseCases.Produto.SalvarConfiguracaoFilialProdutoSemQuantidadeDisponivel();

                    var inp = new Enterprise.UseCases.Produto.SalvarConfiguracaoFilialProdutoSemQuantidadeDisponivel.Input
                    {
                        Itens = CursorFox.ConverterArrayFoxParaLista<Enterprise.UseCases.Produto.SalvarConfiguracaoFilialProdutoSemQuantidadeDisponivel.InputItem>(itens, new[] { "CodigoProduto", "VendaSemQuantidadeDisponivelProdutoAnterior", "VendaSemQuantidadeDisponivelProduto", "IdProdutoSemDisponibilidade", "Excluir", "CodigoFilial", "VendaSemQuantidadeDisponivelFilialAnterior", "VendaSemQuantidadeDisponivelFilial" }).ToList(),
                        UsuarioOid = usuarioOid,
                        Sistema = sistema,
                        OpcaoSistema = opcaoSistema,
                        VersaoSistema = versaoSistema
                    };

                    // TransactionContext, ObterDataHoraBD and ObterDadosUsuario are each
                    // instantiated per call, so nothing carries over between invocations from Fox.
                    var res = caso.Executar(inp, dbc, new TransactionContext(), new ObterDataHoraBD(), new ObterDadosUsuario());

                    ret = new ResultadoOperacaoFox
                    {
                        Status = res.Status,
                        Erro = res.Erro,
                        Resultado = (res.Status == StatusOperacao.SUCESSO) && res.Resultado.Gravou
                    };
                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown while the context is disposed, is converted
                // into an error result for Fox.
                ret = ResultadoOperacaoFox.ObterResultadoExcecao(e);
            }

            return ret;
        }
    }
}
