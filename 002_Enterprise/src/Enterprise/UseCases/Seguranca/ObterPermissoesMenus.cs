/*
 * Builds a domain's menu lists, each with access flags for one user. Executar runs the validation
 * pipeline, then _BuscarNoBanco loads the lists. Unless the user is a system administrator, it
 * then resolves each list's access. To do so it expands the user into their groups, loads the
 * matching PERMISSAO rows into the Permissoes field, and takes access from the list's own rows,
 * the domain level or a parent list. That query must run before any ObterAcessoPermissao call.
 * Lists still unresolved at the end get full access.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using GalraRo.Core;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Seguranca
{
    public class ObterPermissoesMenus
    {
        /// <summary>
        /// Holds the PERMISSAO rows for the loaded lists and the user's identities. It is unset
        /// until _BuscarNoBanco fills it, and ObterAcessoPermissao reads only from it.
        /// </summary>
        private List<PermissaoDominio> Permissoes = null!;

        public ResultadoOperacao<List<ObterPermissoesMenusOutput>> Executar(ObterPermissoesMenusInput dados, EnterpriseDBContext dbContext)
        {
            try
            {
                // A null input becomes an all-default one, which then fails the OidDominio rule (0
                // is not above 7) instead of throwing.
                dados = dados ?? new ();

                ResultadoValidacao<ObterPermissoesMenusInput> resultadoValidacao = _ExecutarValidacoes(dados, dbContext);

                if (resultadoValidacao.DadosValidos)
                {
                    return _BuscarNoBanco(dados, dbContext);
                }
                else
                {
                    // A validation failure returns an ERRO result with code E000A, passing the
                    // pipeline's message as %mensagem.
                    return new ResultadoOperacao<List<ObterPermissoesMenusOutput>>()
                    {
                        Resultado = null
                        , Status = StatusOperacao.ERRO
                        , Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } }) }
                    };
                }


            }
            catch (Exception e)
            {
                // Any exception, database failures included, becomes an error result instead of
                // propagating.
                return ObterResultadoOperacaoParaExcecao<List<ObterPermissoesMenusOutput>>.Obter(e);
            }
        }
        public ResultadoValidacao<ObterPermissoesMenusInput> _ExecutarValidacoes(ObterPermissoesMenusInput dados, EnterpriseDBContext dbContext)
        {
            // Each rule pairs a condition with its failure message. OidDominio must lie in
            // 8..100000, OidUsuario must be positive and not 7, and both must exist in their
            // tables.
            return new PipelineValidacoes<ObterPermissoesMenusInput>(dados)
                .Adicionar(_ => dados.OidDominio > 7, _ => "OidDominio é obrigatório.")
                .Adicionar(_ => dados.OidDominio <= 100000, _ => "OidDominio deve ser um OID interno.")
                .Adicionar(_ => dados.OidUsuario > 0 && dados.OidUsuario != 7, _ => "OidUsuario é obrigatório.")
                .Adicionar(_ => ExecutarSQL.VerificarExisteRegistro($"SELECT 1 FROM CATEGORIA_R WHERE OID = {dados.OidDominio} AND RESCOPO = 10779",dbContext), _ => "OidDominio é inválido.")
                .Adicionar(_ => ExecutarSQL.VerificarExisteRegistro($"SELECT 1 FROM USUARIO_R WHERE OID = {dados.OidUsuario}",dbContext), _ => "OidUsuario é inválido.")
            .Executar();
        }
        private ResultadoOperacao<List<ObterPermissoesMenusOutput>> _BuscarNoBanco(ObterPermissoesMenusInput input, EnterpriseDBContext dbContext)
        {
            List<ParametroSQL> parametros = new()
            {
                new() { Nome = "@OidDominio", Valor = input.OidDominio }
            };

            // Stays empty unless a menu code is given, so the main query then filters only by
            // domain, OID range and category.
            string sqlWhere = "";

            //Filtros no banco
            if (!string.IsNullOrWhiteSpace(input.CodigoMenu))
            {
                parametros.Add(new() { Nome = "@Codigo", Valor = input.CodigoMenu });
                sqlWhere = "AND L.CODIGO = @Codigo";
            }

            // Rows come back ordered by type name, then by list name. This order is kept in the
            // output, which matters because appended ancestor rows are later cut off by count.
            var dados = ExecutarSQL
                .ReadAsObject<ListaDeObjetosDominio>(@$"SELECT L.OID OidListaDeObjetos, L.Nome, L.Codigo, L.RESCOPO OidEscopo, L.RCATEGORIA OidCategoria, T.NOME TipoLista
                    FROM LISTADEOBJETOS_R L
                     JOIN ITEM T ON T.OID = L.RCATEGORIA
                    WHERE L.OID < 100000
                    AND L.RDOMINIO = @OidDominio {sqlWhere} 
                    AND L.RCATEGORIA IN (1080, 1085, 2063, 2110, 34945)
                    ORDER BY TipoLista, L.Nome", dbContext, parametros);

            //Considerar apenas se usuário não for administrador do sistema
            if (dados.Count > 0 && !UsuarioAdministradorSistema(input.OidUsuario, dbContext))
            {
                // Remembers how many rows belong to the domain, so ancestor rows appended below
                // can be dropped before output.
                int totQuantidadeInicial = dados.Count;
                int[] oidUsuarios = MontarGruposDoUsuario(input.OidUsuario, dbContext);

                //Caso a requisição seja por um código de menu especifico busca todas as listas do menu pois o mesmo possui um nivel de hierarquia acima dele com acessos
                if (!string.IsNullOrWhiteSpace(input.CodigoMenu))
                {
                    // Materialized with ToList because the loop below appends to dados, and
                    // enumerating a lazy filter over a list while adding to it throws.
                    var listasHierarquia = dados.Where(x => x.OidEscopo != input.OidDominio).ToList(); // buscar acesso no nivel superior considerando que nos dominios no nivel do menu deve ser atribuida a permissao

                    foreach (var item in listasHierarquia)
                    {                        
                        int oidLista = item.OidEscopo;

                        // Walks up the chain of parents by OidEscopo, appending each ancestor. It
                        // stops at the domain, at an OID of 7 or below, or when no row exists.
                        // Example: list 500 with scope 420, whose scope is domain 30, appends list
                        // 420 and stops. Ancestors shared by several lists are appended once per
                        // list.
                        do
                        {
                            parametros = new()
                            {
                                new() { Nome = "@OidLista", Valor = oidLista }
                            };

                            var listaEscopo = ExecutarSQL
                                .ReadAsObject<ListaDeObjetosDominio>(@$"SELECT L.OID OidListaDeObjetos, L.Nome, L.Codigo, L.RESCOPO OidEscopo, L.RCATEGORIA OidCategoria, T.NOME TipoLista
                                FROM LISTADEOBJETOS_R L
                                 JOIN ITEM T ON T.OID = L.RCATEGORIA
                                WHERE L.OID IN (SELECT OID FROM LISTADEOBJETOS_R WHERE OID = @OidLista)", dbContext, parametros).FirstOrDefault();

                            if (listaEscopo == null) break;

                            dados.Add(listaEscopo);

                            oidLista = listaEscopo.OidEscopo;
                        } 
                        while (oidLista != input.OidDominio && oidLista > 7);
                    }
                }

                // Includes the appended ancestors, so their permission rows are loaded too.
                int[] oidListaDeObjetos = dados.Select(x => x.OidListaDeObjetos).ToArray();

                Permissoes = ExecutarSQL
                    .ReadAsObject<PermissaoDominio>(@$"SELECT RESCOPO OidEscopo, RUSUARIO OidUsuario, Acesso 
                                    FROM PERMISSAO WHERE {SqlHelper.ToSqlWhereIn("RESCOPO", oidListaDeObjetos)} AND {SqlHelper.ToSqlWhereIn("RUSUARIO", oidUsuarios)}", dbContext);

                // The user's access on the domain itself is the default for lists directly under
                // it. No matching row (-1) means full access.
                int oidPermissao = ObterAcessoPermissao(input.OidDominio, oidUsuarios, dbContext);

                if (oidPermissao == -1)
                {
                    oidPermissao = ObterValorPermissaoTotal(); //acesso total
                }

                foreach (var item in dados.Where(x => x.OidEscopo == input.OidDominio))
                {
                    int oidEscopoPermissao = ObterAcessoPermissao(item.OidListaDeObjetos, oidUsuarios, dbContext);
                    // A list's own permission overrides the domain default.
                    item.Acesso = oidEscopoPermissao == -1 ? oidPermissao : oidEscopoPermissao;
                }

                // This filter is lazy and re-evaluated per item, so a list whose Acesso was filled
                // by an earlier recursive call is skipped.
                var listas = dados.Where(x => x.Acesso == null);

                foreach (var item in listas)
                {
                    CarregarAcessoLista(item, dados, oidUsuarios, dbContext);
                }

                listas = dados.Where(x => x.Acesso == null && x.OidEscopo != input.OidDominio);

                //casos não reconhecidos no carregamento de acessos pegara os acessos do menu de nicel superior
                foreach (var item in listas)
                {
                    // Covers lists left null when CarregarAcessoLista filled only their parent
                    // through recursion; they copy access down from the nearest resolved ancestor.
                    CopiarAcessoListaSuperior(item, dados, dbContext);
                }

                if (!string.IsNullOrWhiteSpace(input.CodigoMenu) && dados.Count > totQuantidadeInicial)
                {
                    // Appended ancestors sit after the original rows, so taking the first count
                    // keeps exactly the domain's lists in their query order.
                    dados = dados.Take(totQuantidadeInicial).ToList(); //obter apenas os dominios
                }
            }

            List<ObterPermissoesMenusOutput> saida = new();

            foreach (var item in dados)
            {
                // Acesso is null for administrators and for lists with no resolved ancestor, and
                // both get full access. Example: on a category 1085 list, access 5 makes Permite
                // and SomenteLeitura true, while access 0 makes Permite false.
                int acesso = item.Acesso ?? ObterValorPermissaoTotal();

                saida.Add(new()
                {
                    OidListaDeObjetos = item.OidListaDeObjetos,
                    Nome = item.Nome,
                    Codigo = item.Codigo ?? "",
                    TipoLista = item.TipoLista,
                    OidTipoLista = item.OidCategoria,
                    Permite = acesso > 0,
                    SomenteLeitura = item.OidCategoria.IsIn(1085, 34945) && acesso == 5, //permissao R no item de menu e editor texto
                    SoNaoExclui = item.OidCategoria.IsIn(1085, 34945) && acesso == 15,
                    OidEscopo = item.OidEscopo
                });
            }

            return new ResultadoOperacao<List<ObterPermissoesMenusOutput>>() { Resultado = saida, Status = StatusOperacao.SUCESSO, Erro = null };
        }
        /// <summary>
        /// Full-access value, used when no permission row applies and for lists still unresolved at
        /// output.
        /// </summary>
        private int ObterValorPermissaoTotal() //total da propriedade
        {    
            return 31; //Manter apenas 31 limiti da Tag aceso da tabela do MU
        }
        /// <summary>
        /// Builds the identities whose permissions count, in priority order: the user, then their
        /// direct groups from AGRUPAMENTO with role 7, then 1 last. Group 1 is skipped in the loop
        /// so it appears only once, at the end. Example: user 42 in groups 300 and 1 gives [42,
        /// 300, 1].
        /// </summary>
        private int[] MontarGruposDoUsuario(int oidUsuario, EnterpriseDBContext dbContext)
        {
            List<int> oidUsuarios = new List<int>() { oidUsuario };
            List<ParametroSQL> parametros = new() { new() { Nome = "@OidUsuario", Valor = oidUsuario } };

            //obter um nivel de agrupamento
            var grupos = ExecutarSQL
                .ObterColunaList<int>("SELECT RGRUPO FROM AGRUPAMENTO WHERE RITEM = @OidUsuario AND RPAPEL = 7", dbContext, parametros);

            foreach (var grupo in grupos)
            {
                if (grupo != 1) oidUsuarios.Add(grupo);
            }

            oidUsuarios.Add(1); //privilegios granulares padroes sempre existem
            return oidUsuarios.ToArray();
        }
        /// <summary>
        /// Resolves a list from its own permission row, or else from its parent among the loaded
        /// lists. If the parent is unresolved, it recurses to fill the parent but leaves this list
        /// null for CopiarAcessoListaSuperior. A list whose parent is not loaded stays null.
        /// </summary>
        private void CarregarAcessoLista(ListaDeObjetosDominio lista, List<ListaDeObjetosDominio> listas, int[] oidUsuarios, EnterpriseDBContext dbContext)
        {
            if (lista.Acesso != null) return;

            var acesso = ObterAcessoPermissao(lista.OidListaDeObjetos, oidUsuarios, dbContext);

            if (acesso != -1) 
            {
                lista.Acesso = acesso;
                return;
            }

            var listaEscopo = listas.Where(x => x.OidListaDeObjetos == lista.OidEscopo).FirstOrDefault();

            if (listaEscopo != null)
            {
                if (listaEscopo.Acesso != null)
                {
                    lista.Acesso = listaEscopo.Acesso;
                    return;
                }

                CarregarAcessoLista(listaEscopo, listas, oidUsuarios, dbContext);
            }
        }
        /// <summary>
        /// Recurses upward first, then takes the parent's value on the way back, so access flows
        /// down from the nearest resolved ancestor. If no loaded ancestor has access, the list
        /// stays null.
        /// </summary>
        private void CopiarAcessoListaSuperior(ListaDeObjetosDominio lista, List<ListaDeObjetosDominio> listas, EnterpriseDBContext dbContext)
        {
            if (lista.Acesso != null) return;

            var listaEscopo = listas.Where(x => x.OidListaDeObjetos == lista.OidEscopo).FirstOrDefault();

            if (listaEscopo != null)
            {
                if (listaEscopo.Acesso != null)
                {
                    lista.Acesso = listaEscopo.Acesso;
                    return;
                }

                CopiarAcessoListaSuperior(listaEscopo, listas, dbContext);
                lista.Acesso = listaEscopo.Acesso;
            }
        }
        /// <summary>
        /// Checks the identities in order and returns the first non-negative Acesso for this scope,
        /// or -1 if none matches. A 0 stops the search as a denial, and so does any positive value,
        /// so earlier identities win even when a later one grants more. Example: with [42, 300, 1]
        /// and rows 300→15 and 1→31, it returns 15.
        /// </summary>
        private int ObterAcessoPermissao(int oidEscopo, int[] oidUsuarios, EnterpriseDBContext dbContext)
        {
            int acesso = -1;
            int aux = 0;
            foreach (var usuario in oidUsuarios)
            {
                var permissao = Permissoes.Where(x => x.OidEscopo == oidEscopo && x.OidUsuario == usuario).FirstOrDefault();

                if (permissao != null)
                {
                    acesso = permissao.Acesso;
                    if (acesso == 0)
                    {
                        break;
                    }
                    else if (acesso > aux) aux = acesso;
                    if (aux > 0) { acesso = aux; break; }
                }
            }
            return acesso;
        }
        /// <summary>
        /// Identities 1 and 10 count as administrators without a lookup. Any other user qualifies
        /// only if their USUARIO_COM_PRIVILEGIOS_DE_ADMINISTRADOR parameter reads S, in either
        /// case.
        /// </summary>
        private bool UsuarioAdministradorSistema(int oidUsuario, EnterpriseDBContext dbContext) //Considerar privilegios granulares
        {
            if (oidUsuario.IsIn(1, 10))
                return true;
            
            var parametroInput = new Parametro.ObterParametroIndividualInput()
            {
                NomeInterno = "USUARIO_COM_PRIVILEGIOS_DE_ADMINISTRADOR",
                OidItem = oidUsuario
            };
            var parametro = new Parametro.ObterParametroIndividual().Executar(parametroInput, dbContext, true).RBang().Valor.ToUpper();

            return parametro == "S";
        }
        /// <summary>
        /// Working row for one list. Acesso stays null until resolved, and OidEscopo points at the
        /// parent list or the domain.
        /// </summary>
        record ListaDeObjetosDominio
        {
            public int OidListaDeObjetos { get; set; }
            public string Nome { get; set; } = null!;
            public string? Codigo { get; set; }
            public int? Acesso { get; set; }
            public int OidEscopo { get; set; }
            public int OidCategoria { get; set; }
            public string TipoLista { get; set; } = null!;
        }
        /// <summary>
        /// One PERMISSAO row: the access value a user or group has on a scope.
        /// </summary>
        record PermissaoDominio
        {
            public int OidEscopo { get; set; }
            public int OidUsuario { get; set; }
            public int Acesso { get; set; }
        }
    }
}
