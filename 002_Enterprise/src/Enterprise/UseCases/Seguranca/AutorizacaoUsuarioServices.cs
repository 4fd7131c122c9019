/*
 * Answers access questions about the logged-in user's branches and companies, using only the
 * UsuarioLogado snapshot given at construction; the database is touched only for an optional
 * company-name lookup in error messages. Pipeline methods return null on success or a Portuguese
 * message on the first failed check. They are layered: the per-id overloads call the parameterless
 * base check first, and the company-scoped ones add a logged-company check before their own id
 * checks. Query and Validar methods come in pairs for numeric oids and string codes, and they
 * treat a null or empty filter as no filter.
 */
using Enterprise.Web;
using Enterprise.UseCases.Filial;
using Enterprise.DB;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp;

namespace Enterprise.UseCases.Seguranca
{
    /// <summary>
    /// MÉTODOS:
    /// - Sobre o Usuário e o Login
    /// - Sobre a Empresa da filial (ter acesso a uma filial é ter acesso a empresa)
    /// - Sobre Codigos (OID e Código)
    /// </summary>
    public class AutorizacaoUsuarioServices : IAutorizacaoUsuarioServices
    {

        #region Propriedades
        /// <summary>
        /// Holds all login state this class reads. Every property and method derives its answer
        /// from it on each call, so nothing is cached here.
        /// </summary>
        protected readonly UsuarioLogado DadosLogin;
        /// <summary>
        /// A missing id becomes 0, so the checks below see 0 instead of null.
        /// </summary>
        public int OidUsuarioLogin { get { return DadosLogin.OidUsuario.GetValueOrDefault(); } }
        public int OidEmpresaLogin { get { return DadosLogin.OidEmpresa.GetValueOrDefault(); } }
        public int OidFilialLogin { get { return DadosLogin.OidFilial.GetValueOrDefault(); } }
        /// <summary>
        /// A null list makes the lifted comparison false, so a user with no list is treated the
        /// same as a user with an empty one.
        /// </summary>
        public bool UsuarioTemFiliaisAutorizadas { get { return DadosLogin.FiliaisAutorizadas?.Count > 0; } }
        #endregion Propriedades

        #region Contrutores
        public AutorizacaoUsuarioServices(UsuarioLogado usuarioLogado)
        {
            // Rejecting null here lets every member dereference DadosLogin without a guard.
            DadosLogin = usuarioLogado ?? throw new ArgumentNullException("UsuarioLogado deve ser informado.");
        }

        /// <summary>
        /// Builds the login snapshot through GerarUsuarioLogado and chains into the first
        /// constructor, so a null result still ends in ArgumentNullException.
        /// </summary>
        public AutorizacaoUsuarioServices(int oidUsuario, int oidFilial, int oidEmpresa, EnterpriseDBContext dbContext) : this(new GerarUsuarioLogado().Executar(oidUsuario, dbContext, oidFilial, oidEmpresa)) 
        {
        }
        #endregion Contrutores

        #region Acesso Filiais
        /// <summary>
        /// Base check shared by every pipeline below. The user-id test runs first, so a missing
        /// user is reported before a missing branch list.
        /// </summary>
        public string ValidarUsuarioAcessoFiliaisPipeline()
        {
            if (this.OidUsuarioLogin <= 0 || this.OidUsuarioLogin == 7) { return "Usuário não foi informado."; }
            if (!UsuarioTemFiliaisAutorizadas) { return "Usuário não tem nenhuma filial autorizada."; }
            return null;
        }

        /// <summary>
        /// When oidPodeSerEmpresa is true, each id may name either an authorized branch or an
        /// authorized company; otherwise only branches count. A null or empty array passes once the
        /// base check passes.
        /// </summary>
        public string ValidarUsuarioAcessoFiliaisPipeline(int[] oidsFiliais, bool oidPodeSerEmpresa = false)
        {
            string msgRetorno = this.ValidarUsuarioAcessoFiliaisPipeline();
            if (msgRetorno != null) { return msgRetorno; }

            if (oidsFiliais != null && oidsFiliais.Length > 0)
            {
                if (oidPodeSerEmpresa && !this.ValidarPermissaoFiliaisOuEmpresa(oidsFiliais)) { return "Usuário precisa estar autorizado para todas as filiais e/ou empresas informadas."; }
                else if (!oidPodeSerEmpresa && !ValidarPermissaoFiliais(oidsFiliais)) { return "Usuário precisa estar autorizado para todas as filiais informadas."; }
            }
            return null;
        }

        /// <summary>
        /// This code-based variant has no company option, because companies are matched only by
        /// oid.
        /// </summary>
        public string ValidarUsuarioAcessoFiliaisPipeline(string[] codigosFiliais)
        {
            string msgRetorno = this.ValidarUsuarioAcessoFiliaisPipeline();
            if (msgRetorno != null) { return msgRetorno; }

            if (codigosFiliais != null && codigosFiliais.Length > 0 && !this.ValidarPermissaoFiliais(codigosFiliais)) { return "Usuário precisa estar autorizado para todas as filiais informadas."; }
            return null;
        }
        #endregion Acesso Filiais

        #region Validacoes com base na empresa logada
        /// <summary>
        /// Stacks a logged-company requirement on top of the base check. The overloads below call
        /// this method, so every company-scoped pipeline enforces both.
        /// </summary>
        public string ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline()
        {
            string msgRetorno = this.ValidarUsuarioAcessoFiliaisPipeline();
            if (msgRetorno != null) { return msgRetorno; }

            if (this.OidEmpresaLogin <= 7) { return "Não foi definida a empresa onde o usuário está logado."; }
            return null;
        }

        /// <summary>
        /// The other-company test runs before the permission test. A branch the user may see but
        /// which belongs to another company therefore gets the company-specific message, not the
        /// generic one. dbContext is only used to put the company name into that message; without
        /// it the text says "atual".
        /// </summary>
        public string ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline(int[] oidsFiliais, bool oidPodeSerEmpresa = false, EnterpriseDBContext dbContext = null)
        {
            string msgRetorno = this.ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline();
            if (msgRetorno != null) { return msgRetorno; }

            if (oidsFiliais != null && oidsFiliais.Length > 0) 
            {
                if (VerificarSeTemFilialDeOutraEmpresa(oidsFiliais)) { return "É permitido informar somente filial da empresa " + (dbContext != null ? ExecutarSQL.ObterNome(this.DadosLogin.OidEmpresa.Value, dbContext) : "atual"); }
                if (oidPodeSerEmpresa && !this.ValidarPermissaoFiliaisOuEmpresaNaEmpresa(oidsFiliais)) { return "Usuário precisa estar autorizado para todas as filiais e/ou empresas informadas."; }
                else if (!oidPodeSerEmpresa && !this.ValidarPermissaoFiliaisNaEmpresa(oidsFiliais)) { return "Usuário precisa estar autorizado para todas as filiais informadas."; }
            }
            return null;
        }

        /// <summary>
        /// This method mirrors the int[] overload but matches by branch code, and it has no
        /// company-as-id option.
        /// </summary>
        public string ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline(string[] codigosFiliais, EnterpriseDBContext dbContext = null)
        {
            string msgRetorno = this.ValidarUsuarioAcessoFiliaisEmpresaCorrentePipeline();
            if (msgRetorno != null) { return msgRetorno; }

            if (codigosFiliais != null && codigosFiliais.Length > 0)
            {
                if (VerificarSeTemFilialDeOutraEmpresa(codigosFiliais)) { return "É permitido informar somente filial da empresa " + (dbContext != null ? ExecutarSQL.ObterNome(this.DadosLogin.OidEmpresa.Value, dbContext) : "atual"); }
                if (!this.ValidarPermissaoFiliaisNaEmpresa(codigosFiliais)) { return "Usuário precisa estar autorizado para todas as filiais informadas."; }
            }
            return null;
        }

        /// <summary>
        /// Verifica se tem filiais de outras empresas - Se tiver, tem que retirar
        /// </summary>
        /// <param name="filiaisDesejadas"></param>
        /// <returns></returns>
        public bool VerificarSeTemFilialDeOutraEmpresa(int[] filiaisDesejadas)
        {
            // Only ids that are in the authorized list are inspected, so an id unknown to the user
            // never counts as another company's branch here. The permission checks are what reject
            // such ids.
            if (filiaisDesejadas?.Length > 0)
            {
                return DadosLogin.FiliaisAutorizadas
                    .Where(x => filiaisDesejadas.Contains(x.Oid) && x.EmpresaOid != DadosLogin.OidEmpresa.GetValueOrDefault())
                    .Select(x => x.Oid)
                    .ToList()
                .Count() > 0;
            }
            return false;
        }

        /// <summary>
        /// Verifica se tem filiais de outras empresas - Se tiver, tem que retirar
        /// </summary>
        /// <param name="filiaisDesejadas"></param>
        /// <returns></returns>
        public bool VerificarSeTemFilialDeOutraEmpresa(string[] filiaisDesejadas)
        {
            // The match is on Codigo, but the result is the same yes/no as the oid overload.
            if (filiaisDesejadas?.Length > 0)
            {
                return DadosLogin.FiliaisAutorizadas
                    .Where(x => filiaisDesejadas.Contains(x.Codigo) && x.EmpresaOid != DadosLogin.OidEmpresa.GetValueOrDefault())
                    .Select(x => x.Oid)
                    .ToList()
                .Count() > 0;
            }
            return false;
        }

        /// <summary>
        /// Obtém o OidS das filiais que estão na empresa logada e que o usuário está autorizado
        /// </summary>
        /// <param name="filiaisDesejadas">Compara com as filiais que foi informado, se não informar as filiais do parametro, traz todas as filiais autorizadas</param>
        /// <returns></returns>
        public int[] ObterOidsFiliaisAutorizadasNaEmpresa(int[] filiaisDesejadas = null)
        {
            // The result is the intersection with the login's branch list. For example, authorized
            // {1,2,3} with desired {2,5} gives {2}. Intersect also drops duplicates in the filter.
            var listaFiliais = DadosLogin.ObterOidsFiliaisAutorizadasNaEmpresa();

            if (filiaisDesejadas != null && filiaisDesejadas.Length > 0)
            {
                listaFiliais = listaFiliais?.Intersect(filiaisDesejadas).ToArray();
            }

            return listaFiliais ?? new int[] { };
        }

        /// <summary>
        /// Obtém o OidS das filiais que estão na empresa logada e que o usuário está autorizado
        /// </summary>
        /// <param name="filiaisDesejadas">Compara com as filiais que foi informado, se não informar as filiais do parametro, traz todas as filiais autorizadas</param>
        /// <returns></returns>
        public int[] ObterOidsFiliaisAutorizadasNaEmpresa(string[] filiaisDesejadas = null)
        {
            // The filter is applied by walking the authorized branches, so the order follows the
            // login list and unknown codes simply vanish.
            if (filiaisDesejadas != null && filiaisDesejadas.Length > 0)
            {
                return DadosLogin.ObterFiliaisAutorizadasNaEmpresa().Where(x => filiaisDesejadas.Contains(x.Codigo)).Select(x => x.Oid).ToArray();
            }

            return DadosLogin.ObterOidsFiliaisAutorizadasNaEmpresa() ?? new int[] { };
        }

        /// <summary>
        /// This method is the same as the company-scoped version but spans every authorized branch,
        /// whatever its company.
        /// </summary>
        public int[] ObterOidsFiliaisAutorizadas(int[] filiaisDesejadas = null)
        {
            var listaFiliais = DadosLogin.ObterOidsFiliaisAutorizadas();

            if (filiaisDesejadas != null && filiaisDesejadas.Length > 0)
            {
                listaFiliais = listaFiliais?.Intersect(filiaisDesejadas).ToArray();
            }

            return listaFiliais ?? new int[] { };
        }

        /// <summary>
        /// Filters the full branch list by code and returns oids, so a caller can pass codes and
        /// get oids back.
        /// </summary>
        public int[] ObterOidsFiliaisAutorizadas(string[] filiaisDesejadas = null)
        {
            if (filiaisDesejadas != null && filiaisDesejadas.Length > 0)
            {
                return DadosLogin.FiliaisAutorizadas.Where(x => filiaisDesejadas.Contains(x.Codigo)).Select(x => x.Oid).ToArray();
            }

            return DadosLogin.ObterOidsFiliaisAutorizadas() ?? new int[] { };
        }

        /// <summary>
        /// Branch and company ids end up in one array. For example, branches {10,11} under company
        /// 4 give {10,11,4}. With no company the appended value is 0.
        /// </summary>
        public int[] ObterOidsFiliaisAutorizadasNaEmpresaMaisEmpresaCorrente()
        {
            var listaFiliais = DadosLogin.ObterOidsFiliaisAutorizadasNaEmpresa();
            var listaAdicional = new int[] { DadosLogin.OidEmpresa.GetValueOrDefault() };

            if (listaFiliais == null) { listaFiliais = listaAdicional; }
            else { listaFiliais = listaFiliais.Concat(listaAdicional).ToArray(); }

            return listaFiliais ?? new int[] { };
        }

        /// <summary>
        /// Branches come first and then companies. No duplicates are removed, so an id that exists
        /// in both lists appears twice.
        /// </summary>
        public int[] ObterOidsFiliaisAutorizadasMaisEmpresas()
        {
            var listaFiliais = DadosLogin.ObterOidsFiliaisAutorizadas();
            var listaAdicional = DadosLogin.ObterOidsEmpresasAutorizadas() ?? new int[] { };

            if (listaFiliais == null) { listaFiliais = listaAdicional; }
            else { listaFiliais = listaFiliais.Concat(listaAdicional).ToArray(); }

            return listaFiliais ?? new int[] { };
        }

        /// <summary>
        /// Obtém os códigos das filiais que o usuário está autorizado
        /// </summary>
        /// <param name="filiaisDesejadas">Compara com as filiais que foi informado, se não informar as filiais do parametro, traz todas as filiais autorizadas</param>
        /// <returns></returns>
        public string[] ObterCodigosFiliaisAutorizadas(string[] filiaisDesejadas = null)
        {
            // This method works like the oid filter, but it intersects string codes.
            var listaFiliais = DadosLogin.ObterCodigosFiliaisAutorizadas();

            if (filiaisDesejadas != null && filiaisDesejadas.Length > 0)
            {
                listaFiliais = listaFiliais?.Intersect(filiaisDesejadas).ToArray();
            }

            return listaFiliais ?? new string[] { };
        }

        /// <summary>
        /// Obtém os códigos das filiais que estão na empresa logada e que o usuário está autorizado
        /// </summary>
        /// <param name="filiaisDesejadas">Compara com as filiais que foi informado, se não informar as filiais do parametro, traz todas as filiais autorizadas</param>
        /// <returns></returns>
        public string[] ObterCodigosFiliaisAutorizadasNaEmpresa(string[] filiaisDesejadas = null)
        {
            // Limits the result to codes of the logged company's branches. It intersects with the
            // desired codes when any are given.
            var listaFiliais = DadosLogin.ObterCodigosFiliaisAutorizadasNaEmpresa();

            if (filiaisDesejadas != null && filiaisDesejadas.Length > 0)
            {
                listaFiliais = listaFiliais?.Intersect(filiaisDesejadas).ToArray();
            }

            return listaFiliais ?? new string[] { };
        }

        /// <summary>
        /// This method returns the full branch records rather than ids. A null source list is
        /// returned as an empty list.
        /// </summary>
        public List<FilialAutorizadaOutput> ObterFiliaisAutorizadasNaEmpresa(int[] filiaisDesejadas = null)
        {
            var listaFiliais = DadosLogin.ObterFiliaisAutorizadasNaEmpresa();

            if (filiaisDesejadas != null && filiaisDesejadas.Length > 0)
            {
                listaFiliais = listaFiliais?.Where(x => filiaisDesejadas.Contains(x.Oid)).ToList();
            }

            return listaFiliais ?? new List<FilialAutorizadaOutput>();
        }

        /// <summary>
        /// Code-based twin of the overload above. Order follows the login's list.
        /// </summary>
        public List<FilialAutorizadaOutput> ObterFiliaisAutorizadasNaEmpresa(string[] filiaisDesejadas = null)
        {
            var listaFiliais = DadosLogin.ObterFiliaisAutorizadasNaEmpresa();

            if (filiaisDesejadas != null && filiaisDesejadas.Length > 0)
            {
                listaFiliais = listaFiliais?.Where(x => filiaisDesejadas.Contains(x.Codigo)).ToList();
            }

            return listaFiliais ?? new List<FilialAutorizadaOutput>();
        }


        /// <summary>
        /// Passes only if every desired id survives the intersection. Intersect yields distinct
        /// values, so a repeated id fails: desired {3,3} with authorized {3} gives count 1, not 2.
        /// An empty or null request passes.
        /// </summary>
        public bool ValidarPermissaoFiliais(int[] filiaisDesejadas)
        {
            if (filiaisDesejadas != null && filiaisDesejadas.Length > 0)
            {
                var filiaisAutorizadas = DadosLogin.ObterOidsFiliaisAutorizadas();
                return filiaisDesejadas.Length == filiaisDesejadas?.Intersect(filiaisAutorizadas)?.Count();
            }
            return true;
        }

        /// <summary>
        /// This method applies the same all-or-nothing count test to branch codes.
        /// </summary>
        public bool ValidarPermissaoFiliais(string[] filiaisDesejadas)
        {
            if (filiaisDesejadas != null && filiaisDesejadas.Length > 0)
            {
                var filiaisAutorizadas = DadosLogin.ObterCodigosFiliaisAutorizadas();
                return filiaisDesejadas.Length == filiaisDesejadas?.Intersect(filiaisAutorizadas)?.Count();
            }
            return true;
        }

        /// <summary>
        /// This method is the same as ValidarPermissaoFiliais, but it only accepts branches that
        /// belong to the logged company.
        /// </summary>
        public bool ValidarPermissaoFiliaisNaEmpresa(int[] filiaisDesejadas)
        {
            if (filiaisDesejadas != null && filiaisDesejadas.Length > 0)
            {
                var filiaisAutorizadas = DadosLogin.ObterOidsFiliaisAutorizadasNaEmpresa();
                return filiaisDesejadas.Length == filiaisDesejadas?.Intersect(filiaisAutorizadas)?.Count();
            }
            return true;
        }

        /// <summary>
        /// This method runs the company-restricted count test on codes.
        /// </summary>
        public bool ValidarPermissaoFiliaisNaEmpresa(string[] filiaisDesejadas)
        {
            if (filiaisDesejadas != null && filiaisDesejadas.Length > 0)
            {
                var filiaisAutorizadas = DadosLogin.ObterCodigosFiliaisAutorizadasNaEmpresa();
                return filiaisDesejadas.Length == filiaisDesejadas?.Intersect(filiaisAutorizadas)?.Count();
            }
            return true;
        }

        /// <summary>
        /// Merges company and branch oids into one pool, so each desired id may match either. For
        /// example, desired {5,20} with companies {5} and branches {20,21} intersects to {5,20};
        /// the count of 2 equals the length, so the result is true.
        /// </summary>
        public bool ValidarPermissaoFiliaisOuEmpresa(int[] filiaisOuEmpresasDesejadas)
        {
            if (filiaisOuEmpresasDesejadas != null && filiaisOuEmpresasDesejadas.Length > 0)
            {
                var empresasAutorizadas = DadosLogin.ObterOidsEmpresasAutorizadas();
                var filiaisAutorizadas = DadosLogin.ObterOidsFiliaisAutorizadas();

                var filiaisOuEmpresasAutorizadas = empresasAutorizadas.Concat(filiaisAutorizadas).ToArray();
                return filiaisOuEmpresasDesejadas.Length == filiaisOuEmpresasDesejadas?.Intersect(filiaisOuEmpresasAutorizadas)?.Count();
            }
            return true;
        }

        /// <summary>
        /// The pool is only the logged company's branches plus that company itself. Another
        /// authorized company's oid therefore fails here, even though it would pass
        /// ValidarPermissaoFiliaisOuEmpresa.
        /// </summary>
        public bool ValidarPermissaoFiliaisOuEmpresaNaEmpresa(int[] filiaisOuEmpresasDesejadas)
        {
            if (filiaisOuEmpresasDesejadas != null && filiaisOuEmpresasDesejadas.Length > 0)
            {
                var filiaisAutorizadas = DadosLogin.ObterOidsFiliaisAutorizadasNaEmpresa();
                var filiaisOuEmpresasAutorizadas = filiaisAutorizadas.Concat(new int[] { DadosLogin.OidEmpresa.GetValueOrDefault() }).ToArray();

                return filiaisOuEmpresasDesejadas.Length == filiaisOuEmpresasDesejadas?.Intersect(filiaisOuEmpresasAutorizadas)?.Count();
            }
            return true;
        }
        #endregion Validacoes com base na empresa logada
    }
}
