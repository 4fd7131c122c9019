/*
 * Lists active sellers for the checkout screen. When ListarTodos is set, validation is skipped and
 * every active seller is returned, ordered by code. Otherwise the user's data and authorized
 * branches are validated first. The result is then the active sellers from any authorized branch,
 * plus the seller whose code equals filtros.Codigo, ordered by name. The user-data and branch
 * lookups go through MemoizeOneArgument wrappers keyed on the (user id, context) tuple, and the
 * validation rules and the query both call those same wrappers. Exceptions become error results,
 * and no transaction is used.
 */
using System;
using System.Collections.Generic;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.Usuario;
using Enterprise.Validacoes;
using Enterprise.Utils;
using System.Linq;
using Enterprise.DB;
using Enterprise.UseCases.Erros;

namespace Enterprise.UseCases.Vendedor
{
    public class ListarVendedoresParaCheckOut
    {
        /// <summary>
        /// Wraps ListarFiliaisAutorizadasPorUsuario in MemoizeOneArgument, keyed on the tuple of
        /// user id and context, so repeated calls on one instance go through the same function. The
        /// final argument 0 is passed through as is.
        /// </summary>
        private Func<(int, EnterpriseDBContext), ResultadoOperacao<ListarFiliaisAutorizadasOutput>>
        _ObterFiliasAutorizadas
        = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<ListarFiliaisAutorizadasOutput>>(
            ((int OidUsuario, EnterpriseDBContext dbContext) input) =>
        {
            return new ListarFiliaisAutorizadasPorUsuario()
                .Executar(input.OidUsuario, input.dbContext, 0);
        })
        .Memoize();

        /// <summary>
        /// Wraps ObterDadosUsuario the same way, keyed on the (user id, context) tuple, so the rule
        /// and its message lambda both call through this field.
        /// </summary>
        private Func<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>>
        _ObterDadosUsuario
        = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>>(
            ((int OidUsuario, EnterpriseDBContext dbContext) input) =>
        {
            return new ObterDadosUsuario()
                .Executar(input.OidUsuario, input.dbContext);
        })
        .Memoize();

        public ResultadoOperacao<ListarVendedoresCheckOutOutPut> Executar(ListarVendedoresCheckOutInput filtros, EnterpriseDBContext dbContext)
        {

            try
            {
                // Returning early here means the ListarTodos branch inside _ExecutarValidacoes is
                // never reached from Executar.
                if (filtros.ListarTodos) {
                    return _ContinuarAposValidacoes(filtros, dbContext);
                }

                ResultadoValidacao<string> dadosValidacao =
                                _ExecutarValidacoes(filtros, dbContext);

                ResultadoOperacao<ListarVendedoresCheckOutOutPut> resultadoOperacao;

                if (dadosValidacao.DadosValidos)
                {
                    resultadoOperacao = _ContinuarAposValidacoes(filtros, dbContext);
                }
                else
                {
                    resultadoOperacao = new ResultadoOperacao<ListarVendedoresCheckOutOutPut>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                            {
                                { "%mensagem", dadosValidacao.Mensagem }
                            })
                        }
                    };
                }

               ResultadoOperacao <ListarVendedoresCheckOutOutPut> ret = resultadoOperacao;

                return ret;
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<ListarVendedoresCheckOutOutPut>.Obter(e);
            }
        }

        public ResultadoValidacao<string> _ExecutarValidacoes(ListarVendedoresCheckOutInput filtros, EnterpriseDBContext dbContext)
        {

            if (filtros.ListarTodos) {
                return new PipelineValidacoes<string>(null).Executar();
            }

            // First, the user's data must load. Next, the branch lookup must succeed and return at
            // least one branch, unless filtros.Codigo is set, in which case short-circuiting
            // passes both branch rules. Each message lambda calls the same lookup again to read
            // Erro.Mensagem.
            ResultadoValidacao<string> dadosValidacao = new PipelineValidacoes<string>(null)

                        .Adicionar(_ => ValidarResultadoOperacao.Executar(_ObterDadosUsuario((filtros.OidUsuario, dbContext))),
                        _ => _ObterDadosUsuario((filtros.OidUsuario, dbContext)).Erro.Mensagem)
                        .Adicionar(_ => filtros.Codigo != null || ValidarResultadoOperacao.Executar(_ObterFiliasAutorizadas((filtros.OidUsuario, dbContext)))
                        , _ => _ObterFiliasAutorizadas((filtros.OidUsuario, dbContext)).Erro.Mensagem,
                        null)
                        .Adicionar(_ => filtros.Codigo != null  || _ObterFiliasAutorizadas((filtros.OidUsuario, dbContext)).Resultado.Filiais.Count > 0,
                               _ => $"Nenhuma filial autorizada para o usuário")
                        .Executar();

            return dadosValidacao;

        }

        public ResultadoOperacao<ListarVendedoresCheckOutOutPut> _ContinuarAposValidacoes(
            ListarVendedoresCheckOutInput filtros,
            EnterpriseDBContext dbContext)
        {

            // The authorized branches are fetched only for the filtered case, and their codes feed
            // the Contains test on CodigoFilial.
            var resultadoFiliaisAutorizadas = filtros.ListarTodos ? null : _ObterFiliasAutorizadas((filtros.OidUsuario, dbContext));

            var filiais = filtros.ListarTodos ? null : resultadoFiliaisAutorizadas.Resultado.Filiais;

            // In both queries a null Inativo counts as active through the "?? false" fallback.
            // ListarTodos orders by Codigo, while the filtered query orders by Nome and also
            // includes the seller matching filtros.Codigo, whatever that seller's branch.
            var listaVendedores = filtros.ListarTodos ? dbContext.Vendedores
                .Where(
                    v => (v.Inativo ?? false) == false
                )
                .OrderBy(v => v.Codigo)
                .ToList()
                :
                dbContext.Vendedores
                .Where(
                    v => (filiais.Select(f => f.Codigo).Contains(v.CodigoFilial) || (filtros.Codigo != null && v.Codigo == filtros.Codigo))
                && (v.Inativo ?? false) == false
                )
                .OrderBy(v => v.Nome)
                .ToList();


            return new ResultadoOperacao<ListarVendedoresCheckOutOutPut>()
            {
                Resultado = new ListarVendedoresCheckOutOutPut()
                {
                    Vendedores = _ObterListaVendedoresOutput(listaVendedores)
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };

        }

        /// <summary>
        /// Copies each entity into an output record, with PessoaOid filling both Oid and PessoaOid.
        /// A null list yields an empty list.
        /// </summary>
        private List<VendedorCheckOutOutPut> _ObterListaVendedoresOutput(List<Models.Vendedor> vendedores)
        {

            List<VendedorCheckOutOutPut> listaVendedores = new List<VendedorCheckOutOutPut>();

            vendedores?.ForEach(vendedor =>
            {

                listaVendedores.Add(new VendedorCheckOutOutPut()
                {
                    Nome = vendedor.Nome,
                    Codigo = vendedor.Codigo,
                    Oid = vendedor.PessoaOid,
                    CodigoFilial = vendedor.CodigoFilial,
                    CodigoGerente = vendedor.CodigoGerente,
                    PessoaOid = vendedor.PessoaOid,
                    AreaDeVenda = vendedor.AreaDeVenda,
                    Inativo = vendedor.Inativo,

                });

            });

            return listaVendedores;
        }
    }
}
