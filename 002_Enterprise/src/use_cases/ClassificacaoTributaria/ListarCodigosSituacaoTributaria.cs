/*
 * Loads the tax situation codes into a static cache for COM callers and serves single items from
 * it by 1-based position. The _ method can first bring the CBSIBS_CST table up to
 * VERSAO_SEFAZ_ATUAL with an embedded SQL script, then runs the listing use case and returns only
 * the count in Registros. ObterItem needs an earlier successful call to _ on any instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Enterprise.DB;
using Enterprise.UseCases.ClassificacaoTributaria;
using Enterprise.Logging;

namespace Enterprise.Fox.UseCases.ClassificacaoTributaria;

[ComVisible(true)]
public class ListarCodigosSituacaoTributaria
{
    /// <summary>
    /// Because this is static, a list loaded through one instance is read by ObterItem on every
    /// other instance. Each call to _ that reaches the listing use case replaces it.
    /// </summary>
    private static List<SituacaoTributariaOutput> ListaCache;

    private const int VERSAO_SEFAZ_ATUAL = 2;

    public ResultadoOperacaoFox _(bool verificarCargaInicial = false)
    {
        try
        {
            var dbContext = new ObterDBContext().Obter();

            if (verificarCargaInicial)
            {
                if (!CarregarBancoDeDados(dbContext))
                {
                    // A failed table update returns before the listing runs, so ListaCache keeps
                    // whatever an earlier call left in it.
                    return new ResultadoOperacaoFox()
                    {
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000B",
                            Mensagem = $"Não foi possível atualizar a tabela CBSIBS_CST automaticamente para a versão {VERSAO_SEFAZ_ATUAL}, entre em contato com o suporte técnico."
                        },
                        Registros = 0
                    };
                }
            }

            var useCase = new Enterprise.UseCases.ClassificacaoTributaria.ListarCodigosSituacaoTributaria();
            var resultado = useCase.Executar(dbContext);

            // On failure the cache becomes null, so ObterItem returns null and Registros reports
            // 0.
            ListaCache = resultado.Status == StatusOperacao.SUCESSO ? resultado.Resultado.ClassificacoesTributarias : null;

            return new ResultadoOperacaoFox()
            {
                Status = resultado.Status,
                Erro = resultado.Erro,
                Registros = ListaCache?.Count ?? 0
            };
        }
        catch (Exception e)
        {
            return ResultadoOperacaoFox.ObterResultadoExcecao(e);
        }
    }

    public SituacaoTributariaOutput ObterItem(int id)
    {
        if (ListaCache != null)
        {
            // id is 1-based, so id 1 reads element 0. An id of 0 or one above the count throws
            // ArgumentOutOfRangeException from the list indexer, which is not caught here.
            return ListaCache[id - 1];
        }

        return null;
    }

    /// <summary>
    /// Returns false instead of throwing when the version check or the script fails, after logging
    /// the full stack trace. True covers both an up-to-date table and a successful script run.
    /// </summary>
    private bool CarregarBancoDeDados(EnterpriseDBContext dbContext)
    {
        try
        {
            if (!_VersaoTabelaEstaAtualizada(VERSAO_SEFAZ_ATUAL, "CBSIBS_CST", dbContext))
            {
                // Replacing the @@VERSAO_SEFAZ@@ placeholder with the constant makes the script
                // and the C# check compare against the same version number.
                var scriptVersao = _ObterScriptVersao_2_CBSIBS_CST().Replace("@@VERSAO_SEFAZ@@", $"{VERSAO_SEFAZ_ATUAL}");
                ExecutarSQL.ExecutarScript(dbContext, scriptVersao);
            }

            return true;
        }
        catch (Exception e)
        {
            var log = new Log("ListarClassificacaoTributaria.CarregarBancoDeDados");
            log.Error(ObterStackTraceCompleta.Obter(e));

            return false;
        }
    }

    private string _ObterScriptVersao_2_CBSIBS_CST()
    {
        // The script reads the highest stored version for CBSIBS_CST, inserts a version 0 row if
        // there is none, and treats an empty table as version 0. Only when the target is higher
        // and no ##CBSIBS_CST_SEFAZ table exists does it fill that temp table, MERGE CBSIBS_CST to
        // match it, record the new version and drop the temp table.
        return @"
        DECLARE @VERSAO INT, @VERSAOSEFAZ INT

        SET @VERSAOSEFAZ = @@VERSAO_SEFAZ@@;

        SELECT @VERSAO = MAX(Versao) FROM ControleScriptInterno WHERE NomeInterno = 'CBSIBS_CST';
        IF @VERSAO IS NULL
            INSERT INTO ControleScriptInterno(NomeInterno, Versao) VALUES ('CBSIBS_CST', 0);
        IF @VERSAO IS NULL OR NOT EXISTS (SELECT 1 FROM CBSIBS_CST)
            SET @VERSAO = 0;

        IF @VERSAOSEFAZ > @VERSAO AND ISNULL(OBJECT_ID('##CBSIBS_CST_SEFAZ'),0) = 0
        BEGIN
            -- Criar temporária com a tabela da Sefaz
            SELECT * INTO ##CBSIBS_CST_SEFAZ FROM CBSIBS_CST WHERE 1=2;
            
            INSERT INTO ##CBSIBS_CST_SEFAZ (CST, Descricao)
            VALUES
                ('000','Tributação integral'),
                ('010','Tributação com alíquotas uniformes'),
                ('011','Tributação com alíquotas uniformes reduzidas'),
                ('200','Alíquota zero ou Reduzida'),
                ('220','Alíquota fixa'),
                ('221','Alíquota fixa proporcional'),
                ('222','Redução de base de cálculo'),
                ('400','Isenção'),
                ('410','Imunidade e não incidência'),
                ('510','Diferimento'),
                ('515','Diferimento com redução de alíquota'),
                ('550','Suspensão'),
                ('620','Tributação monofásica'),
                ('800','Transferência de crédito'),
                ('810','Ajuste de IBS na ZFM'),
                ('811','Ajustes'),
                ('820','Tributação em declaração de regime específico'),
                ('830','Exclusão de base de cálculo');

            -- Deixar CBSIBS_CST igual a temporária
            MERGE INTO CBSIBS_CST AS T
            USING ##CBSIBS_CST_SEFAZ AS S
            ON (T.CST = S.CST)
            WHEN MATCHED THEN
                UPDATE SET T.DESCRICAO = S.DESCRICAO, T.ATUALIZADOEM = GETDATE(), T.ATUALIZADOPOR = 1
            WHEN NOT MATCHED THEN
                INSERT (CST, DESCRICAO, ATUALIZADOEM) VALUES (S.CST, S.DESCRICAO, GETDATE())
            WHEN NOT MATCHED BY SOURCE THEN
                DELETE;
            
            UPDATE ControleScriptInterno SET Versao = @VERSAOSEFAZ, ExecutadoEm = GetDate() WHERE NomeInterno = 'CBSIBS_CST';
            DROP TABLE ##CBSIBS_CST_SEFAZ;
        END
        GO
        ";
    }

    /// <summary>
    /// Example: a stored version of 1 against a target of 2 gives false, so the script runs. With
    /// no row at all, ISNULL yields 0, which also gives false.
    /// </summary>
    private bool _VersaoTabelaEstaAtualizada(int versaoSEFAZ, string tabela, EnterpriseDBContext dbContext)
    {
        int versao = ExecutarSQL.ObterColuna<int>("ISNULL(MAX(Versao),0)", "ControleScriptInterno", "NomeInterno", tabela, dbContext);
        return versao >= versaoSEFAZ;
    }
}
