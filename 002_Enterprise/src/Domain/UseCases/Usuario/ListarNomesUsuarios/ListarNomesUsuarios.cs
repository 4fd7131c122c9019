/*
 * Lists the distinct users (OID and Nome) linked through Utilizacao to a set of branches, leaving
 * out items named '#Apagado#' and sorting by name. A given branch code selects that branch through
 * a subquery; otherwise the branches authorized for the user are used. The raw rows from
 * ExecutarSQL.Dict are mapped to UsuarioOutput. Any exception becomes a failed result.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Usuario;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Enterprise.Logging;
using System.Reflection;

namespace Enterprise.UseCases.Usuario.ListarNomesUsuarios
{

    public class ListarNomesUsuarios
    {

        /// <summary>
        /// Exceptions from the branch lookup, the query or the row mapping all come back through
        /// ObterResultadoOperacaoParaExcecao rather than being thrown.
        /// </summary>
        public ResultadoOperacao<ListaUsuarioOutput> Executar(EnterpriseDBContext dbContext, int oidUsuario,string codigoFilial)
        {
            try
            {
                return _ObterOpcoes(dbContext, oidUsuario,codigoFilial);
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<ListaUsuarioOutput>.Obter(e);
            }

        }

        private ResultadoOperacao<ListaUsuarioOutput> _ObterOpcoes(EnterpriseDBContext dbContext, int oidUsuario,string codigoFilial)
        {
            var logger = new Log(MethodBase.GetCurrentMethod()!.Name);

            using (SqlConnection connection = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                // The returned text is inserted as is into the IN clause below. It is either a
                // subquery or a comma-separated list of OIDs.
                string filiais = obterFiliais(dbContext, oidUsuario, codigoFilial);

                connection.Open();

                // Distinct collapses a user linked to several of the branches into one row. Where
                // 0=0 lets every later condition start with "and".
                String sql = $@"Select Distinct
                   IT.OID
                 , IT.Nome
              From Usuario US
              join Item IT
                   on US.OID = IT.OID
              join Utilizacao UT
                   on US.OID = UT.RItem
             Where 0=0
               and UT.RUtilizado in ({filiais}) 
                and IT.Nome != '#Apagado#'
            Order By IT.Nome";

                var resultado = ExecutarSQL.Dict(sql, dbContext, null);

                var usuarios = new List<UsuarioOutput>();

                // Rows that lack either the OID or the Nome column are skipped silently. A value
                // that Convert.ToInt32 cannot convert throws, and the outer catch handles it.
                foreach (var grupo in resultado)
                {
                    if (grupo.TryGetValue("OID", out var par_idUsu) &&
                    grupo.TryGetValue("Nome", out var par_nome))
                    {

                        var usuario = new UsuarioOutput
                        {
                            Oid = Convert.ToInt32(par_idUsu),
                            Nome = Convert.ToString(par_nome),

                        };
                        usuarios.Add(usuario);
                    }
                }

                return new ResultadoOperacao<ListaUsuarioOutput>
                {
                    Resultado = new ListaUsuarioOutput
                    {
                        Usuarios = usuarios
                    }
                };

            }
        }

        /// <summary>
        /// With a branch code, it returns a subquery that resolves the code to its Oid, with the
        /// code passed through SqlHelper.TratarString. Otherwise it joins the OIDs of the user's
        /// authorized branches; for example, branches 3 and 7 give "3,7". It returns an empty
        /// string when the user has none.
        /// </summary>
        private string obterFiliais(EnterpriseDBContext dbContext, int oidUsuario,string codigoFilial)
        {
            if (!string.IsNullOrEmpty(codigoFilial))
            {
                return $"Select Oid From FilialCad Where Filial = {SqlHelper.TratarString(codigoFilial)}" ;
            }


            var filiaisAutorizadasUsuario = new Filial.ListarFiliaisAutorizadasPorUsuario().Executar(oidUsuario, dbContext, 0);

            if (filiaisAutorizadasUsuario.Resultado.Filiais.Any())
            {
                return string.Join(",", filiaisAutorizadasUsuario.Resultado.Filiais.Select(f => f.Oid));

            }

            return "";

        }
    }

}
