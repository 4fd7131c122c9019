/*
 * Resolves the accounting plan of accounts for a TPO and a branch (filial), returning its oid and
 * trimmed name. After validation, _ContinuarAposValidacoes first looks for a TpoContabiliza row
 * for that TPO and branch whose plan oid is above 7, joined to PlanosDeContas. If none exists, it
 * falls back to the branch's PLANO_CONTABIL_ATIVO parameter, read by _ObterParametroPlanoContabil.
 * Exceptions are turned into a failure result, and a success may carry null when neither source
 * yields a plan.
 */
using System.Linq;

using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Enterprise.UseCases.Parametro;

using Enterprise.DB;
using System;

namespace Enterprise.UseCases.AtivoFixo;

public class DefinirPlanoContaContabil :
    IDefinirPlanoContaContabil
{
    public record Input
    {
        public int TpoOid { get; set; } = 0;
        public int FilialOid { get; set; } = 0;
    }

    public record Output
    {
        public int Oid { get; set; } = 0;
        public string Nome { get; set; }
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
    /// Both oids must exceed 7, and the null check comes before them. Any failure is reported as
    /// E000A with the pipeline message in %mensagem.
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
            .Adicionar(
                p => p.FilialOid > 7,
                $"O OID da filial deve ser maior que {7}."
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

        // This is only set on success, when the out value is not meant to be read.
        erroSistema = null!;
        return true;
    }

    private static Output _ContinuarAposValidacoes(
        Input input, EnterpriseDBContext dbContext
    ) {
        int oid;

        // There is no ordering, so if several TpoContabiliza rows match the same TPO and branch,
        // whichever row the database returns first wins.
        Output? retorno = (
            from a in dbContext.TpoContabiliza
            join b in dbContext.PlanosDeContas on a.PlanoDeContasOid equals b.Oid
            where a.TpoOid == input.TpoOid
            where a.FilialOid == input.FilialOid
            where a.PlanoDeContasOid > 7
            select new Output {
                Oid = b.Oid,
                Nome = b.Nome.TrimEnd(),
            }
        ).FirstOrDefault();

        // The parameter fallback is used only when the TPO has no usable mapping for this branch.
        if( retorno == null ) {
            oid = _ObterParametroPlanoContabil( input.FilialOid, dbContext );

            // A parameter that is missing or not an integer yields 7 and fails this test, leaving
            // retorno null.
            if( oid > 7 ) {
                retorno = dbContext.PlanosDeContas
                    .Where( p => p.Oid == oid )
                    .Select( p => new Output {
                        Oid = p.Oid,
                        Nome = p.Nome.TrimEnd(),
                    })
                    .FirstOrDefault();
            }
        }

        return retorno;
    }

    /// <summary>
    /// This reads the PLANO_CONTABIL_ATIVO parameter with the branch oid as OidItem. It returns the
    /// parsed integer, or 7 when the output or Valor is null or not numeric; "120" gives 120.
    /// </summary>
    private static int _ObterParametroPlanoContabil(
        int filialOid, EnterpriseDBContext dbContext
    ) {
        ObterParametroInput input = new() {
            NomeInterno = "PLANO_CONTABIL_ATIVO",
            OidItem = filialOid
        };
        ObterParametros caso = new();

        ObterParametroOutput output = caso.Executar( input, dbContext, false ).RBang();

        string stringValor = output?.Valor;
        if( stringValor is not null ) {
            if( int.TryParse( stringValor, out int valor ) ) {
                return valor;
            }
        }

        return 7;
    }
}
