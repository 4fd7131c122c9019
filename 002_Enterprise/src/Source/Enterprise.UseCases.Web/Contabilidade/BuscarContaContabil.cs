/*
 * Looks up a single ledger account for a chart of accounts and returns it wrapped in a
 * ResultadoOperacao. Executar first runs the validation pipeline. On failure it returns status
 * ERRO with code E000A. On success it builds a SQL query from fixed joins plus the filters given
 * in the input and maps the first row. Any exception is turned into an error result instead of
 * being thrown.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using System;
using System.Linq;

namespace Enterprise.UseCases.Contabilidade
{
    public class BuscarContaContabil
    {
        public ResultadoOperacao<BuscarContaContabilOutput> Executar(BuscarContaContabilInput input, EnterpriseDBContext dbContext)
        {
            try
            {
                var validacoes = _ExecutarValidacoes(input, dbContext);

                // Starts as a success with a null result, so a valid input that matches no row
                // still returns SUCESSO with Resultado null.
                ResultadoOperacao<BuscarContaContabilOutput> resposta = new()
                {
                    Resultado = null,
                    Status = StatusOperacao.SUCESSO
                };

                if (!validacoes.DadosValidos)
                {
                    resposta.Status = StatusOperacao.ERRO;
                    // The pipeline's message is passed under the "%mensagem" key. For example,
                    // PlanoDeContasOid 0, Oid 0 and CodigoReduzido "x" fails the second rule, so
                    // "Plano de Contas não foi informado." reaches the E000A message.
                    resposta.Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", validacoes.Mensagem } })
                    };
                }

                if (validacoes.DadosValidos)
                {
                    resposta.Resultado = _ContinuarAposValidacoes(input, dbContext);
                }

                return resposta;
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<BuscarContaContabilOutput>.Obter(e, e.Message);
            }
        }

        private ResultadoValidacao<bool> _ExecutarValidacoes(BuscarContaContabilInput input, EnterpriseDBContext dbContext)
        {
            // Each rule is a predicate with its message. The rules require either a plan or an
            // account Oid above 7, and at least one account filter: reduced code, mask or Oid.
            return new PipelineValidacoes<bool>(true)
                .Adicionar(_ => input != null, "Input não foi informado.")
                .Adicionar(_ => input.PlanoDeContasOid > 7 || input.Oid > 7, "Plano de Contas não foi informado.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(input.CodigoReduzido) || !string.IsNullOrWhiteSpace(input.HierarquiaMascara) || input.Oid > 7, "Nenhum filtro da conta foi informado.")
                .Executar();
        }

        public BuscarContaContabilOutput _ContinuarAposValidacoes(BuscarContaContabilInput input, EnterpriseDBContext dbContext)
        {
            SqlTextBuilder sqlText = new();

            sqlText
                .Adicionar("SELECT CC.Oid, CC.Nome, CC.HierarquiaMascara, CC.HierarquiaNumero, CC.CodigoReduzido, ")
                .Adicionar("CC.PeriodoInicial, CC.PeriodoFinal, CC.Analitica, ")
                .Adicionar("CC.GRUPOPRINCIPAL GrupoPrincipalOid, G.Nome GrupoPrincipal, ISNULL(S.OID,0) ContaSuperiorOid, ")
                .Adicionar("ISNULL(S.NOME,0) ContaSuperiorNome, ISNULL(S.HIERARQUIAMASCARA,0) ContaSuperiorHierarquiaMascara, ")
                .Adicionar("P.OID PlanoDeContasOid, P.NOME PlanoDeContas ")
                .Adicionar("FROM CONTACONTABIL_R CC ")
                .Adicionar(" LEFT JOIN ITEM G ON G.OID = CC.GRUPOPRINCIPAL ")
                .Adicionar(" LEFT JOIN CONTACONTABIL_R S ON S.OID = CC.RESCOPO AND S.OID > 7 ")
                .Adicionar(" JOIN ITEM P ON P.OID = CC.RPLANODECONTAS ")
                .Adicionar("WHERE CC.OID > 7 ");

            // These conditions are appended after the fixed WHERE clause and narrow the result
            // together.
            sqlText.AdicionarAndCondicaoOID("CC.RPLANODECONTAS", input.PlanoDeContasOid);
            sqlText.AdicionarAndCondicaoOID("CC.OID", input.Oid);
            sqlText.AdicionarAndCondicao("CC.HIERARQUIAMASCARA", input.HierarquiaMascara);
            sqlText.AdicionarAndCondicao("CC.CODIGOREDUZIDO", input.CodigoReduzido);

            // When several rows match, only the first one is returned.
            var resposta = sqlText.BuscarDados<BuscarContaContabilOutput>(dbContext).FirstOrDefault();

            return resposta;
        }
    }
}
