/*
 * Finds the company and default branch of a user. It first checks that the user exists, then loads
 * the Utilizacoes row linking the user (ItemOid) to the UNIDADE_PADRAO unit. That row is loaded
 * together with its FilialUtilizada and the branch's Empresa, then mapped into
 * ObterEmpresaUsuarioLogadoOutput. A failed validation yields error E000A, a missing link yields
 * E000C, and exceptions go through ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace Enterprise.UseCases.Empresa
{
    public class ObterEmpresaUsuarioLogado {
        public ResultadoOperacao<ObterEmpresaUsuarioLogadoOutput> Executar(int? oidUsuario, EnterpriseDBContext dbContext)
        {
            try
            {
                var resultadoValidacoes = _ExecutarValidacoes(oidUsuario, dbContext);
                // The validation message fills the "%mensagem" placeholder of the E000A error
                // text.
                if (resultadoValidacoes.DadosValidos)
                    return _ContinuarAposValidacoes(oidUsuario, dbContext);
                else
                    return new ResultadoOperacao<ObterEmpresaUsuarioLogadoOutput>() { Resultado = null, Status = StatusOperacao.ERRO, Erro = new ErroSistema() {
                        CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { 
                            {"%mensagem", resultadoValidacoes.Mensagem}
                        })} };
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<ObterEmpresaUsuarioLogadoOutput>.Obter(e);
            }
        }

        public ResultadoValidacao<int> _ExecutarValidacoes(int? oidUsuario, EnterpriseDBContext dbContext)
        {            
            // SingleOrDefault throws if more than one user shares the Oid, and Executar turns that
            // into an error result.
            return new PipelineValidacoes<int>(oidUsuario ?? 7)
                    .Adicionar(_ => dbContext.Usuarios.Where(x => x.Oid == oidUsuario).SingleOrDefault() != null,
                        $"Usuário de Oid [{oidUsuario}] não encontrado.", null)
                    .Executar();
        }

        private ResultadoOperacao<ObterEmpresaUsuarioLogadoOutput> _ContinuarAposValidacoes(int? oidUsuario, EnterpriseDBContext dbContext)
        {
            // Include and ThenInclude eager-load the branch and its company so the mapping below
            // can read them from the loaded row.
            var query = dbContext.Utilizacoes
                                .Select(x => x)
                                .Include(x => x.FilialUtilizada)
                                .ThenInclude(f => f.Empresa);

            // More than one default-unit link for the user makes SingleOrDefault throw, which is
            // caught in Executar.
            var utilizacao = query.Where(u => u.ItemOid == oidUsuario && u.UnidadeOid == Enterprise.Oids.Oid.Categoria.Unidade.UNIDADE_PADRAO).SingleOrDefault();
            
            // With no link the result is ERRO with a null Resultado and error E000C. Otherwise it
            // is SUCESSO with the branch and company fields, and Erro stays null.
            return new ResultadoOperacao<ObterEmpresaUsuarioLogadoOutput>() {
                Status = utilizacao == null ? StatusOperacao.ERRO : StatusOperacao.SUCESSO,
                Resultado = utilizacao == null ? null : new ObterEmpresaUsuarioLogadoOutput {
                    OidFilialPadraoUsuario = utilizacao.FilialUtilizada!.Oid,
                    CodigoFilialPadraoUsuario = utilizacao.FilialUtilizada!.CodigoFilial,
                    NomeFilial = utilizacao.FilialUtilizada!.Nome,
                    CodigoEmpresa = utilizacao.FilialUtilizada!.Empresa!.Codigo,
                    NomeEmpresa = utilizacao.FilialUtilizada!.Empresa!.Nome,
                    OidEmpresa = utilizacao.FilialUtilizada!.Empresa!.Oid
                },
                Erro = utilizacao == null ? new ErroSistema {
                    CodigoErro = "E000C",
                    Mensagem = $"Usuário de Oid [{oidUsuario}] não possui filial padrão configurada."
                } : null
            };
        }
    }
}
