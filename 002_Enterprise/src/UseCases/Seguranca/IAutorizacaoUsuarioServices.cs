/*
 * Branch authorization. It returns authorized branches as outputs, oids or codes, validates
 * requested branches, and runs pipeline checks that return strings. Most methods come in int-oid
 * and string-code overloads, with NaEmpresa variants limited to the company.
 */
using Enterprise.DB;
using Enterprise.UseCases.Filial;

namespace Enterprise.UseCases.Seguranca;

public interface IAutorizacaoUsuarioServices
{
    /// <summary>
    /// Both overloads default to null, so a call with no argument matches both and is ambiguous.
    /// Callers must pass a typed array or a cast null.
    /// </summary>
    List<FilialAutorizadaOutput> ObterFiliaisAutorizadasNaEmpresa(int[]? filiaisDesejadas = null);
    List<FilialAutorizadaOutput> ObterFiliaisAutorizadasNaEmpresa(string[]? filiaisDesejadas = null);
    int[] ObterOidsFiliaisAutorizadas(int[]? filiaisDesejadas = null);
    int[] ObterOidsFiliaisAutorizadas(string[]? filiaisDesejadas = null);
    int[] ObterOidsFiliaisAutorizadasMaisEmpresas();
    int[] ObterOidsFiliaisAutorizadasNaEmpresa(int[]? filiaisDesejadas = null);
    int[] ObterOidsFiliaisAutorizadasNaEmpresa(string[]? filiaisDesejadas = null);
    int[] ObterOidsFiliaisAutorizadasNaEmpresaMaisEmpresaCorrente();
    string[] ObterCodigosFiliaisAutorizadas(string[]? filiaisDesejadas = null);
    string[] ObterCodigosFiliaisAutorizadasNaEmpresa(string[]? filiaisDesejadas = null);
    bool ValidarPermissaoFiliais(int[] filiaisDesejadas);
    bool ValidarPermissaoFiliais(string[] filiaisDesejadas);
    bool ValidarPermissaoFiliaisNaEmpresa(int[] filiaisDesejadas);
    bool ValidarPermissaoFiliaisNaEmpresa(string[] filiaisDesejadas);
    bool ValidarPermissaoFiliaisOuEmpresa(int[] filiaisOuEmpresasDesejadas);
    bool ValidarPermissaoFiliaisOuEmpresaNaEmpresa(int[] filiaisOuEmpresasDesejadas);
    
    /// <summary>
    /// For int oids, oidPodeSerEmpresa defaults to false. An optional dbContext is accepted only by
    /// these two EmpresaCorrente overloads.
    /// </summary>
    string ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline(int[] oidsFiliais, bool oidPodeSerEmpresa = false, EnterpriseDBContext? dbContext = null);
    string ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline(string[] codigosFiliais, EnterpriseDBContext? dbContext = null);

    string ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline();
    string ValidarUsuarioAcessoFiliaisPipeline(int[] oidsFiliais, bool oidPodeSerEmpresa = false);
    string ValidarUsuarioAcessoFiliaisPipeline(string[] codigosFiliais);
    string ValidarUsuarioAcessoFiliaisPipeline();
    /// <summary>
    /// Checks whether any requested branch, given by oid or by code, belongs to another company.
    /// </summary>
    bool VerificarSeTemFilialDeOutraEmpresa(int[] filiaisDesejadas);
    bool VerificarSeTemFilialDeOutraEmpresa(string[] filiaisDesejadas);
}
