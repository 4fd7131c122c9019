/*
 * Reads reference records from a PostgreSQL database over Npgsql and turns them into one flat list
 * of output items, each tagged with a record type and a component letter. ObterCadastro wraps the
 * list in a success result, and _ObterListaCadastro picks the path by OpcaoImportacao. "CADASTROS"
 * loads packaging, bases, colorants, final products and collections; any other value loads only
 * the colors used by formulas of the listed products. Each path opens its own connection, which is
 * disposed when the method returns, and hands it to query helpers. Each helper runs one query,
 * reads its rows into DadosCadastro records and closes its reader, and mapping loops then copy
 * those records into ListaCadastroOutputItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.UseCases;
using Enterprise.UseCases.Tintometrico.Contratos;
using Npgsql;

namespace Enterprise.UseCases.Tintometrico.Qualyvinil{
        public class CadastrosQualyvinil : ICadastrosQualyvinil<DadosConexaoPostgreInput, ListaCadastroOutput>
        {
            /// <summary>
            /// Always reports SUCESSO with Erro null, because nothing is caught here: a failed
            /// connection, query or product-id parse throws out to the caller, and
            /// ObterCadastrosQualyvinil turns that into an error result.
            /// </summary>
            public ResultadoOperacao<ListaCadastroOutput> ObterCadastro(DadosConexaoPostgreInput dados)
            {
                return new ResultadoOperacao<ListaCadastroOutput>
                {
                    Resultado  = new ListaCadastroOutput { ListaCadastro = _ObterListaCadastro(dados) },                    
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            }

            public List<ListaCadastroOutputItem> _ObterListaCadastro(DadosConexaoPostgreInput dados)
            {
                                  
                // The comparison is exact and case-sensitive, so "cadastros", null, "FORMULAS" or
                // any other value all take the formula-color branch.
                if (dados.OpcaoImportacao == "CADASTROS") {
                    return _ListarCadastrosQualyvinil(dados);
                } else {
                    return _ListarFormulasQualyvinil(dados);
                }

            }


            public List<ListaCadastroOutputItem> _ListarFormulasQualyvinil(DadosConexaoPostgreInput dados)
            {

                // With `using var`, the connection stays open until the method returns, so
                // _ObterCores and the mapping loop both run before it is disposed.
                using var conexao = new DBPostgreSQL().InicializarConexao(dados);
                                                
                var Cores = _ObterCores(conexao, dados.ListaProdutosFinais);
                
                List<ListaCadastroOutputItem> itens = new List<ListaCadastroOutputItem>();

                // Each color becomes one item of type "COR" with component "T" and capacity 0;
                // items keep the query's row order, which has no ORDER BY.
                foreach (var i in Cores) {
                    
                    ListaCadastroOutputItem lista = new ListaCadastroOutputItem();

                    lista.CodigoExterno = i.CodigoExterno;
                    lista.DescricaoNome = i.Descricao;
                    lista.Capacidade = 0;
                    lista.SistemaTintometrico = dados.SistemaTintometrico;
                    lista.TipoRegistro = "COR";
                    lista.TipoComponente = "T";
                    lista.ExigeFundoLoc = 0;

                    itens.Add(lista);

                }

                return itens;

            }

            public List<DadosCadastro> 
_ObterCores(NpgsqlConnection conexao, string listaProdutosFinais)
            {
                var listaClientes = new List<DadosCadastro>();

                // Splits the comma-separated product ids and parses each one. For example, "10,
                // 12,,15" gives [10, 12, 15]. A null or empty value gives an empty array, so ANY
                // matches nothing and no colors come back, and a non-numeric entry makes int.Parse
                // throw FormatException.
                var produtos = (listaProdutosFinais ?? "")
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(int.Parse)
                    .ToArray();

                // The IN subquery returns each color at most once, even when several formulas of
                // the listed products use it.
                var sqlCor = @"
                   SELECT ID, DESCRICAO
                     FROM PADRAOCOR
                    WHERE ID IN (SELECT ID_PADRAOCOR 
                                   FROM FORMULA 
                                  WHERE ID_PRODUTO = ANY(@produtos)) ";

                using (var comand = new NpgsqlCommand(sqlCor, conexao))
                {
                    // The int array goes in as a single array parameter, so ANY(@produtos)
                    // compares against every element without the ids being written into the SQL
                    // text.
                    comand.Parameters.AddWithValue("produtos", produtos);

                    var Leitor = comand.ExecuteReader();

                    while (Leitor.Read())
                    {
                        DadosCadastro Cadastro = new DadosCadastro();

                        Cadastro.CodigoExterno = Leitor.GetInt32(0).ToString();
                        // GetString throws on a NULL description, and Trim removes any padding
                        // stored around the text.
                        Cadastro.Descricao = Leitor.GetString(1).Trim();
                        listaClientes.Add(Cadastro);
                    }

                    // The reader has to be closed before another command can run on the same
                    // Npgsql connection.
                    Leitor.Close();
                }

                return listaClientes;

            }

            public List<ListaCadastroOutputItem> _ListarCadastrosQualyvinil(DadosConexaoPostgreInput dados)
            {

                using var conexao = new DBPostgreSQL().InicializarConexao(dados);
                                
                // The five queries run one after another on the same connection; this works
                // because each helper closes its reader before returning. Their order also sets
                // the output order: packaging, bases, colorants, final products, collections.
                var Embalagens = _ObterEmbalagens(conexao);
                var Bases =_ObterBases(conexao);
                var Corantes = _ObterCorantes(conexao);
                var Produtos = _ObterProdutosFinais(conexao);
                var Colecoes = _ObterColecoes(conexao);
                
                List<ListaCadastroOutputItem> itens = new List<ListaCadastroOutputItem>();

                //EMBALAGENS (EMBALAGEM)
                foreach (var i in Embalagens) {
                    
                    ListaCadastroOutputItem lista = new ListaCadastroOutputItem();

                    lista.CodigoExterno = i.CodigoExterno;
                    lista.DescricaoNome = i.Descricao;
                    // Only packaging items carry a real capacity, taken from the conteudo column;
                    // every other group sets it to 0.
                    lista.Capacidade = i.Capacidade;
                    lista.SistemaTintometrico = dados.SistemaTintometrico;
                    lista.TipoRegistro = "EMBALAGEM";
                    // Packaging uses a single space as its component code, while the other groups
                    // use the letters B, C, P and G.
                    lista.TipoComponente = " ";
                    lista.ExigeFundoLoc = 0;

                    itens.Add(lista);

                }

                //BASES (PRODUTO BASE)
                foreach (var i in Bases) {
                    
                    ListaCadastroOutputItem lista = new ListaCadastroOutputItem();

                    // The id comes from the base table, and the description joins the product name
                    // and the base name (see _ObterBases).
                    lista.CodigoExterno = i.CodigoExterno;
                    lista.DescricaoNome = i.Descricao;
                    lista.Capacidade = 0;
                    lista.SistemaTintometrico = dados.SistemaTintometrico;
                    lista.TipoRegistro = "BASE";
                    lista.TipoComponente = "B";
                    lista.ExigeFundoLoc = 0;

                    itens.Add(lista);

                }
                //CORANTES (CORANTE)
                foreach (var i in Corantes) {
                    
                    ListaCadastroOutputItem lista = new ListaCadastroOutputItem();

                    lista.CodigoExterno = i.CodigoExterno;
                    lista.DescricaoNome = i.Descricao;
                    lista.Capacidade = 0;
                    lista.SistemaTintometrico = dados.SistemaTintometrico;
                    lista.TipoRegistro = "CORANTE";
                    lista.TipoComponente = "C";
                    lista.ExigeFundoLoc = 0;

                    itens.Add(lista);

                }

                //PRODUTO FINAL (PRODUTOFINAL)
                foreach (var i in Produtos) {
                    
                    ListaCadastroOutputItem lista = new ListaCadastroOutputItem();

                    lista.CodigoExterno = i.CodigoExterno;
                    lista.DescricaoNome = i.Descricao;
                    lista.Capacidade = 0;
                    lista.SistemaTintometrico = dados.SistemaTintometrico;
                    lista.TipoRegistro = "PRODUTO_FINAL";
                    lista.TipoComponente = "P";
                    lista.ExigeFundoLoc = 0;

                    itens.Add(lista);

                }

                //COLECOES
                foreach (var i in Colecoes) {
                    
                    ListaCadastroOutputItem lista = new ListaCadastroOutputItem();

                    lista.CodigoExterno = i.CodigoExterno;
                    lista.DescricaoNome = i.Descricao;
                    lista.Capacidade = 0;
                    lista.SistemaTintometrico = dados.SistemaTintometrico;
                    lista.TipoRegistro = "COLECAO";
                    lista.TipoComponente = "G";
                    lista.ExigeFundoLoc = 0;

                    itens.Add(lista);

                }


                // Each group reads ids from a different table, so CodigoExterno alone does not
                // identify an item across groups; TipoRegistro tells them apart.
                return itens;

            }

            public List<DadosCadastro> 
_ObterEmbalagens(NpgsqlConnection conexao)
            {
                var listaClientes = new List<DadosCadastro>();

                // This query has no ORDER BY, so packaging rows come back in whatever order the
                // database returns them.
                using (var comand = new NpgsqlCommand("select id, descricao, conteudo from embalagem", conexao))
                {
                    var Leitor = comand.ExecuteReader();

                    while (Leitor.Read())
                    {
                        DadosCadastro Cadastro = new DadosCadastro();

                        Cadastro.CodigoExterno = Leitor.GetInt32(0).ToString();
                        Cadastro.Descricao = Leitor.GetString(1);
                        // Capacity is read from the conteudo column as a double.
                        Cadastro.Capacidade = Leitor.GetDouble(2);
                        listaClientes.Add(Cadastro);
                    }

                    Leitor.Close();
                }

                return listaClientes;

            }

              public List<DadosCadastro> 
_ObterBases(NpgsqlConnection conexao)
            {
                var listaClientes = new List<DadosCadastro>();

                // Ordering by b.id_produto keeps the bases of the same product next to each other
                // in the output.
                using (var comand = new NpgsqlCommand("SELECT b.id, p.descricao DescricaoProduto, b.descricao FROM base b  JOIN produto p on b.id_produto = p.id order by b.id_produto", conexao))
                {
                    var Leitor = comand.ExecuteReader();

                    while (Leitor.Read())
                    {
                        DadosCadastro Cadastro = new DadosCadastro();

                        Cadastro.CodigoExterno = Leitor.GetInt32(0).ToString();
                        // Both names are trimmed and joined with a single space. For example,
                        // product "PROD X " and base " BASE Y" give "PROD X BASE Y".
                        Cadastro.Descricao = Leitor.GetString(1).Trim() + " " + Leitor.GetString(2).Trim();
                        listaClientes.Add(Cadastro);
                    }

                    Leitor.Close();
                }

                return listaClientes;

            }
                          public List<DadosCadastro> 
_ObterCorantes(NpgsqlConnection conexao)
            {
                var listaClientes = new List<DadosCadastro>();

                // Colorants are sorted by id.
                using (var comand = new NpgsqlCommand("SELECT id, descricao FROM corante order by id", conexao))
                {
                    var Leitor = comand.ExecuteReader();

                    while (Leitor.Read())
                    {
                        DadosCadastro Cadastro = new DadosCadastro();

                        Cadastro.CodigoExterno = Leitor.GetInt32(0).ToString();
                        Cadastro.Descricao = Leitor.GetString(1);
                        listaClientes.Add(Cadastro);
                    }

                    Leitor.Close();
                }

                return listaClientes;

            }

                          public List<DadosCadastro> 
_ObterProdutosFinais(NpgsqlConnection conexao)
            {
                var listaClientes = new List<DadosCadastro>();

                // Final products come from the PRODUTO table, sorted by id.
                using (var comand = new NpgsqlCommand("SELECT id, descricao FROM PRODUTO order by id", conexao))
                {
                    var Leitor = comand.ExecuteReader();

                    while (Leitor.Read())
                    {
                        DadosCadastro Cadastro = new DadosCadastro();

                        Cadastro.CodigoExterno = Leitor.GetInt32(0).ToString();
                        Cadastro.Descricao = Leitor.GetString(1);
                        listaClientes.Add(Cadastro);
                    }

                    Leitor.Close();
                }

                return listaClientes;

            }

                public List<DadosCadastro> 
_ObterColecoes(NpgsqlConnection conexao)
            {
                var listaClientes = new List<DadosCadastro>();

                // Collections are read from the subcolecao table, sorted by id.
                using (var comand = new NpgsqlCommand("SELECT id, descricao FROM subcolecao order by id", conexao))
                {
                    var Leitor = comand.ExecuteReader();

                    while (Leitor.Read())
                    {
                        DadosCadastro Cadastro = new DadosCadastro();

                        Cadastro.CodigoExterno = Leitor.GetInt32(0).ToString();
                        Cadastro.Descricao = Leitor.GetString(1);
                        listaClientes.Add(Cadastro);
                    }

                    Leitor.Close();
                }

                return listaClientes;

            }

        }

}
