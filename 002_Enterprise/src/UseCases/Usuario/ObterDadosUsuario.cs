/*
 * Turns a user's Oid into a profile with name, company and branch. Executar runs two validations
 * on the Oid first. If they fail, it wraps the pipeline's message in error E000A. If they pass, it
 * reads the user's usage record joined with its item to fill ObterDadosUsuarioOutput. Any
 * exception thrown along the way is turned into a result by ObterResultadoOperacaoParaExcecao, so
 * it does not escape.
 */
using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.Usuario
{
    /// <summary>
    /// Flat result built from the usage record. OidUsuario and Nome come from the joined item,
    /// while OidEmpresa, OidFilial and CodigoFilial come from the record's FilialUtilizada branch.
    /// </summary>
    public class ObterDadosUsuarioOutput
    {
        public int OidUsuario { get; set; }

        public int OidEmpresa { get; set; }

        public int OidFilial { get; set; }

        public string CodigoFilial { get; set; }

        public string Nome { get; set; }
    }

    public class ObterDadosUsuario : IObterDadosUsuario
    {
        public ResultadoOperacao<ObterDadosUsuarioOutput> Executar(
            int? oidUsuario,
            EnterpriseDBContext dbContext
        )
        {
            try
            {
                ResultadoValidacao<int> resultadoValidacoes = _ExecutarValidacoes(
                    oidUsuario,
                    dbContext
                );

                // On failure, the pipeline's message fills the %mensagem placeholder of error
                // E000A, so the caller sees which check failed.
                return resultadoValidacoes.DadosValidos
                    ? _ContinuarAposValidacoes(oidUsuario, dbContext)
                    : new ResultadoOperacao<ObterDadosUsuarioOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem =
                                new ObterMensagemErro().Executar("E000A",
                                    new() { { "%mensagem", resultadoValidacoes.Mensagem } })
                        }
                    };
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<ObterDadosUsuarioOutput>.Obter(
                    excecao
                );
            }
        }

        /// <summary>
        /// Both rules test oidUsuario itself, not the pipeline value. A null Oid seeds 7, but null
        /// &gt; 7 and null == 1 both evaluate false, so null fails the first rule. For example, 8
        /// and 1 pass it and 5 fails. SingleOrDefault throws when two users share the Oid, and
        /// Executar's catch turns that into an error result.
        /// </summary>
        public ResultadoValidacao<int> _ExecutarValidacoes(
            int? oidUsuario,
            EnterpriseDBContext dbContext
        )
        {
            return new PipelineValidacoes<int>(oidUsuario ?? 7).Adicionar(
                    _ => oidUsuario > 7 || oidUsuario == 1,
                    "O Oid do usuário deve ser maior que 7"
                )
                .Adicionar(
                    _ => dbContext.Usuarios.Where(
                        x => x.Oid == oidUsuario
                    ).SingleOrDefault() != null,
                    $"Usuário de Oid [{oidUsuario}] não encontrado."
                )
                .Executar();
        }

        private ResultadoOperacao<ObterDadosUsuarioOutput> _ContinuarAposValidacoes(
            int? oidUsuario,
            EnterpriseDBContext dbContext
        )
        {
            // Only usage rows with UnidadeOid 10449 and ItemOid equal to the user's Oid qualify.
            // No ordering is given, so with several matches FirstOrDefault takes whichever row the
            // database returns first.
            var informacaoAdicionalUsuario = (
                    from x in dbContext.Utilizacoes
                    join n in dbContext.Itens on x.ItemOid equals n.Oid
                    select new { x.UnidadeOid, n.Nome, x.FilialUtilizada, x.ItemOid }
                )
                .Where(x => x.UnidadeOid == 10449 && x.ItemOid == oidUsuario)
                .FirstOrDefault();

            // One null test decides Status, Resultado and Erro together. A success always has a
            // result and no error. A miss has a null result and error E000C, with the Oid in its
            // message.
            ResultadoOperacao<ObterDadosUsuarioOutput> resultado = new()
            {
                Status = informacaoAdicionalUsuario != null
                    ? StatusOperacao.SUCESSO
                    : StatusOperacao.ERRO,
                Resultado = informacaoAdicionalUsuario != null
                    ? new ObterDadosUsuarioOutput
                    {
                        OidUsuario = informacaoAdicionalUsuario.ItemOid,
                        OidEmpresa = informacaoAdicionalUsuario.FilialUtilizada.EmpresaOid,
                        OidFilial = informacaoAdicionalUsuario.FilialUtilizada.Oid,
                        CodigoFilial = informacaoAdicionalUsuario.FilialUtilizada.CodigoFilial,
                        Nome = informacaoAdicionalUsuario.Nome,
                    }
                    : null,
                Erro = informacaoAdicionalUsuario == null
                    ? new ErroSistema
                    {
                        CodigoErro = "E000C",
                        Mensagem = $"Usuário de Oid [{oidUsuario}] não possui filial padrão configurada."
                    }
                    : null
            };

            return resultado;
        }
    }
}
