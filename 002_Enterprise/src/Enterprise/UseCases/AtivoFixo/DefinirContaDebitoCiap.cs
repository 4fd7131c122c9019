/*
 * Resolves the accounting account stored on a TPO under integration key 41796 and returns its id,
 * right-trimmed name and chart-of-accounts id. The flow runs validation first, then the
 * integration lookup in _ObterIntegracaoTpo, then a ContasContabeis query by the parsed id. Bad
 * input produces Falha with code E000A, and an exception is converted by
 * ObterResultadoOperacaoParaExcecao. When the TPO has no numeric value above 7, or no account
 * matches, the result is Sucesso carrying null.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.TPO;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Linq;

namespace Enterprise.UseCases.AtivoFixo
{
    public class DefinirContaDebitoCiap : IDefinirContaDebitoCiap
    {
        public record Input
        {
            public int TpoOid { get; set; }
        }

        public record Output
        {
            public int Oid { get; set; }
            public string Nome { get; set; }
            public int PlanoContasOid { get; set; }
        }

        /// <summary>
        /// Success does not guarantee an Output. A null value means the TPO has no account
        /// configured under key 41796, or the configured account does not exist.
        /// </summary>
        public ResultadoOperacao<DefinirContaDebitoCiap.Output> Executar(DefinirContaDebitoCiap.Input input,
            EnterpriseDBContext dbContext)
        {
            try
            {
                if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
                {
                    return ResultadoOperacao<DefinirContaDebitoCiap.Output>.Falha(erroSistema);
                }

                return ResultadoOperacao<DefinirContaDebitoCiap.Output>
                    .Sucesso(
                        _ContinuarAposValidacoes(input, dbContext)
                    );
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<DefinirContaDebitoCiap.Output>.Obter(ex);
            }
        }

        private static bool _ExecutarValidacoes(DefinirContaDebitoCiap.Input input, out ErroSistema erroSistema)
        {
            // The rules are registered in order, null check first. A TpoOid of 7 or lower fails
            // with the message given here.
            ResultadoValidacao<DefinirContaDebitoCiap.Input> rv = new PipelineValidacoes<DefinirContaDebitoCiap.Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => p.TpoOid > 7, "O OID do TPO deve ser maior que 7.")
                .Executar();
            if (!rv.DadosValidos)
            {
                // The rule message is substituted into the E000A text via %mensagem, and
                // erroSistema is set only on this path.
                erroSistema = new()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new()
                    {
                        {"%mensagem", rv.Mensagem}
                    })
                };
                return false;
            }

            erroSistema = null;
            return true;
        }

        private static Output _ContinuarAposValidacoes(DefinirContaDebitoCiap.Input input, EnterpriseDBContext dbContext)
        {
            int oid = _ObterIntegracaoTpo(input.TpoOid, dbContext);

            // This check filters out the 7 fallback along with any other non-positive or small id.
            // For example, a stored "42" queries account 42, while an empty Valor gives 7 and
            // skips the database.
            if (oid > 7)
            {
                // The projection trims trailing spaces from Nome. FirstOrDefault returns null when
                // the id matches no account.
                Output rv = dbContext.ContasContabeis
                    .Where(p => p.Oid == oid)
                    .Select(p => new DefinirContaDebitoCiap.Output
                    {
                        Oid = p.Oid,
                        PlanoContasOid = p.PlanoContasOid,
                        Nome = p.Nome.TrimEnd()
                    }).FirstOrDefault();
                return rv;
            }

            return null;
        }

        private static int _ObterIntegracaoTpo(int tpoOid, EnterpriseDBContext dbContext)
        {
            ObterValorIntegracaoTpOInput input = new()
            {
                TpoOid = tpoOid,
                OidTpoIntegracao = 41796
            };

            ObterValorIntegracaoTpOOutput rv = new ObterValorIntegracaoTpO()
                .Executar(input, dbContext, true).RBang();
            // Because of ?., a null lookup result leaves valor null instead of throwing.
            string valor = rv?.Valor;
            if (valor != null && int.TryParse(valor, out int oid))
            {
                return oid;
            }

            // This is the same sentinel the caller compares against, so anything unparsable ends
            // as a null Output.
            return 7;
        }
    }
}
