/*
 * Saves the single InterCompany configuration. It marks the input for saving and runs
 * ValidarConfiguracaoInterCompany, stopping with that validator's error when it fails or returns
 * false. Otherwise, inside a transaction, it creates a new record for INCLUSAO or loads the first
 * existing one for any other operation. It then copies every field from the input, encrypts both
 * database passwords, stamps the database time, saves and commits. Any exception rolls the
 * transaction back and becomes an error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.UseCases.InterCompany.Contratos;
using Enterprise.Utils;
using Enterprise.Web;

namespace Enterprise.UseCases.InterCompany;

/// <summary>
/// Grava (Operacao INCLUSAO) ou altera (Operacao ATUALIZACAO) a configuração InterCompany, depois de validada
/// por ValidarConfiguracaoInterCompany. As senhas dos bancos são gravadas criptografadas (formato Renretra.ini),
/// como BuscarConfiguracaoInterCompany as lê.
/// </summary>
public class AtualizarCadastrarConfiguracaoInterCompany
{
    public ResultadoOperacao<AtualizarCadastrarConfiguracaoInterCompanyOutput> Executar(ConfiguracaoInterCompanyInput filtros, UsuarioLogado usuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            // Set before validating so the validator receives the input marked for saving; the
            // flag stays set on the caller's object.
            filtros.ValidacaoParaGravar = true;

            var resultadoValidacao = new ValidarConfiguracaoInterCompany().Executar(filtros, usuario, dbContext);
            // Both an ERRO status and a false result block the save, and the validator's Erro is
            // passed through unchanged.
            if (resultadoValidacao.Status == StatusOperacao.ERRO || resultadoValidacao.Resultado == false)
            {
                return new ResultadoOperacao<AtualizarCadastrarConfiguracaoInterCompanyOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = resultadoValidacao.Erro
                };
            }

            // The transaction opens only after validation, so a rejected input never starts one.
            transactionContext.BeginTransaction(dbContext);

            // Any operation other than INCLUSAO edits the table's first row; First throws when the
            // table is empty, and the catch reports that as an error.
            var configuracao = filtros.Operacao == Operacao.INCLUSAO ? new Models.ConfiguracaoInterCompany()
                                                                    : dbContext.ConfiguracoesInterCompany.First();

            configuracao.HostBDContaRec = filtros.HostBDContaRec;
            configuracao.NomeBDContaRec = filtros.NomeBDContaRec;
            configuracao.UsuarioBDContaRec = filtros.UsuarioBDContaRec;
            // Only the encrypted form of each password is written to the entity, never the plain
            // value from the input.
            configuracao.SenhaBDContaRec = CriptografiaRenretraIni.Criptografar(filtros.SenhaBDContaRec);
            configuracao.HostBDContaPag = filtros.HostBDContaPag;
            configuracao.NomeBDContaPag = filtros.NomeBDContaPag;
            configuracao.UsuarioBDContaPag = filtros.UsuarioBDContaPag;
            configuracao.SenhaBDContaPag = CriptografiaRenretraIni.Criptografar(filtros.SenhaBDContaPag);
            configuracao.ListaOidEmitenteContaPag = filtros.ListaOidEmitenteContaPag;
            configuracao.ListaOidEmitenteContaRec = filtros.ListaOidEmitenteContaRec;
            configuracao.EmissaoInicialContaPag = filtros.EmissaoInicialContaPag;
            configuracao.VencimentoInicialContaPag = filtros.VencimentoInicialContaPag;
            configuracao.EmissaoInicialContaRec = filtros.EmissaoInicialContaRec;
            configuracao.VencimentoInicialContaRec = filtros.VencimentoInicialContaRec;
            configuracao.LocalPortadorContaPagOid = filtros.LocalPortadorContaPagOid;
            configuracao.LocalPortadorContaRecOid = filtros.LocalPortadorContaRecOid;
            configuracao.DocumentoContaPagOid = filtros.DocumentoContaPagOid;
            configuracao.DocumentoContaRecOid = filtros.DocumentoContaRecOid;
            // The timestamp comes from the database clock rather than the application server's.
            configuracao.AtualizadoEm = new ObterDataHoraBD().Executar(dbContext);

            if (filtros.Operacao == Operacao.INCLUSAO)
                dbContext.ConfiguracoesInterCompany.Add(configuracao);
            else
                dbContext.ConfiguracoesInterCompany.Update(configuracao);

            // SaveChanges runs before Commit so the writes belong to the transaction opened above.
            dbContext.SaveChanges();
            transactionContext.Commit();

            return new ResultadoOperacao<AtualizarCadastrarConfiguracaoInterCompanyOutput>
            {
                Resultado = new AtualizarCadastrarConfiguracaoInterCompanyOutput { ConfiguracaoInterCompany = configuracao },
                Status = StatusOperacao.SUCESSO,
                Erro = null
            };
        }
        catch (Exception ex)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<AtualizarCadastrarConfiguracaoInterCompanyOutput>.Obter(ex, ex.Message);
        }
    }
}
