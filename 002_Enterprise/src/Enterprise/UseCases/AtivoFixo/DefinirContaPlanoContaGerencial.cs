/*
 * Looks up the management account configured for a TPO and returns its oid, trimmed name and
 * plan-of-accounts oid. Executar validates the input, then _ContinuarAposValidacoes gets an
 * integer oid from the TPO's integration value through _ObterIntegracaoTpo and loads the matching
 * ContasContabeis row. Any exception becomes a failure result. A success may carry null when no
 * valid oid is configured or no row matches.
 */
using System.Linq;

using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Enterprise.UseCases.TPO;

using Enterprise.DB;
using System;

namespace Enterprise.UseCases.AtivoFixo;

public class DefinirContaPlanoContaGerencial :
    IDefinirContaPlanoContaGerencial
{
    public record Input
    {
        public int TpoOid { get; set; } = 0;
    }

    public record Output
    {
        public int Oid { get; set; } = 0;
        public string Nome { get; set; }
        public int PlanoContasOid { get; set; } = 0;
    }

    public ResultadoOperacao<Output> Executar( Input input, EnterpriseDBContext dbContext ) {
        try {
            if( !_ExecutarValidacoes( input, out ErroSistema erroSistema ) ) {
                return ResultadoOperacao<Output>.Falha( erroSistema );
            }

            return ResultadoOperacao<Output>.Sucesso( _ContinuarAposValidacoes( input, dbContext ) );
        }
        catch( Exception ex ) {
            return Utils.ObterResultadoOperacaoParaExcecao<Output>.Obter( ex );
        }
    }

    /// <summary>
    /// The null check is added before the TpoOid check. A failed check produces error E000A, with
    /// the pipeline's message substituted for %mensagem.
    /// </summary>
    private static bool _ExecutarValidacoes( Input input, out ErroSistema erroSistema ) {
        ResultadoValidacao<Input> resultadoValidacao = new PipelineValidacoes<Input>( input )
            .Adicionar(
                p => p != null,
                $"Dados de entrada inválidos."
            )
            .Adicionar(
                p => p.TpoOid > 7,
                $"O OID do TPO deve ser maior que {7}."
            )
            .Executar();
        if( !resultadoValidacao.DadosValidos ) {
            erroSistema = new() {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro()
                    .Executar( "E000A", new() {
                        { "%mensagem", resultadoValidacao.Mensagem }
                    }),
            };

            return false;
        }

        // This is only reached on success, so callers read erroSistema only when the method
        // returns false.
        erroSistema = null!;
        return true;
    }

    private static Output _ContinuarAposValidacoes(
        Input input, EnterpriseDBContext dbContext
    ) {
        int oid;

        oid = _ObterIntegracaoTpo( input.TpoOid, dbContext );

        // The fallback value 7 from _ObterIntegracaoTpo fails this test, so a missing or invalid
        // setting skips the query.
        if( oid > 7 ) {
            Output resultado = dbContext.ContasContabeis
                .Where( p => p.Oid == oid )
                .Select( p => new Output {
                    Oid = p.Oid,
                    PlanoContasOid = p.PlanoContasOid,
                    Nome = p.Nome.TrimEnd(),
                })
                .FirstOrDefault();

            return resultado;
        }

        // Executar still wraps this null in Sucesso.
        return null!;
    }

    /// <summary>
    /// This reads the integration value for the TPO under the fixed id 41799 and parses it. It
    /// returns 7 when the output or Valor is null or the text is not an integer; "15" gives 15 and
    /// "abc" gives 7.
    /// </summary>
    private static int _ObterIntegracaoTpo(
        int tpoOid, EnterpriseDBContext dbContext
    ) {
        ObterValorIntegracaoTpOInput input = new() {
            TpoOid = tpoOid,
            OidTpoIntegracao = 41799
        };
        ObterValorIntegracaoTpO caso = new();

        ObterValorIntegracaoTpOOutput output = caso.Executar( input, dbContext, true ).RBang();

        string stringValor = output?.Valor;
        if( stringValor is not null ) {
            if( int.TryParse( stringValor, out int valor ) ) {
                return valor;
            }
        }

        return 7;
    }
}
