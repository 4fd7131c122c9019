/*
 * Reads catalog data from a PostgreSQL database through Npgsql and returns it as a flat list of
 * ListaCadastroOutputItem wrapped in a success result. ObterCadastro calls _ObterListaCadastro,
 * which uses OpcaoImportacao to choose one of two listings. One is the colors referenced by
 * formulas of the requested final products. The other is the full listing of packaging, bases,
 * colorants and final products. Each path opens one connection and hands it to the _Obter query
 * helpers in turn, then maps their DadosCadastro rows into output items stamped with a fixed
 * TipoRegistro and TipoComponente. Nothing here catches exceptions, so connection or query
 * failures reach the caller.
 */
using Enterprise.UseCases.Tintometrico.Contratos;
using Npgsql;

namespace Enterprise.UseCases.Tintometrico.Renner
{
    public class CadastrosRenner : ICadastrosRenner<DadosConexaoPostgreInput, ListaCadastroOutput>
    {
        /// <summary>
        /// Status is SUCESSO whenever the listing returns, so an empty query result still succeeds
        /// with an empty ListaCadastro; failures surface only as exceptions.
        /// </summary>
        public ResultadoOperacao<ListaCadastroOutput> ObterCadastro(DadosConexaoPostgreInput dados)
        {
            ListaCadastroOutput Saida;
            ResultadoOperacao<ListaCadastroOutput> ret;

            Saida = new ListaCadastroOutput();
            Saida.ListaCadastro = _ObterListaCadastro(dados);

            ret = new ResultadoOperacao<ListaCadastroOutput>()
            {
                Resultado = Saida,
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };

            return ret;
        }
        /// <summary>
        /// The != comparison is ordinal and case-sensitive, so only the exact text "CADASTROS"
        /// selects the full listing; any other value, including null or "cadastros", goes to the
        /// color listing built from formulas.
        /// </summary>
        public List<ListaCadastroOutputItem> _ObterListaCadastro(DadosConexaoPostgreInput dados)
        {
            if (dados.OpcaoImportacao != "CADASTROS")
            {
                return _ListarFormulasRenner(dados);
            }

            return _ListarCadastrosRenner( dados);
        }
        /// <summary>
        /// Lists the colors used by the formulas of the products in dados.ListaProdutosFinais, one
        /// COR item per color row, with Capacidade fixed at 0 and TipoComponente "T".
        /// </summary>
        public List<ListaCadastroOutputItem> _ListarFormulasRenner(DadosConexaoPostgreInput dados)
        {
            List<ListaCadastroOutputItem> ListaRetorno = new List<ListaCadastroOutputItem>();
            List<DadosCadastro> lstResultado;
             
            // The connection is declared with using, so it is disposed when this method returns,
            // after _ObterCores has finished reading from it.
            DBPostgreSQL db = new DBPostgreSQL();
            using NpgsqlConnection conexao = db.InicializarConexao(dados);

            lstResultado = _ObterCores(conexao, dados.ListaProdutosFinais); 

            foreach (DadosCadastro cadastro in lstResultado)
            {              
                ListaCadastroOutputItem L = new ListaCadastroOutputItem();

                L.CodigoExterno = cadastro.CodigoExterno;
                L.DescricaoNome = cadastro.Descricao;
                L.Capacidade = 0;
                L.SistemaTintometrico = dados.SistemaTintometrico;
                L.TipoRegistro = "COR";
                L.TipoComponente = "T";
                L.ExigeFundoLoc = 0;

                ListaRetorno.Add(L);
            }
            
            return ListaRetorno;
        }
        /// <summary>
        /// Returns code and description of each PADRAOCOR row whose color code appears in some
        /// FORMULA row for one of the listed products; because the match is an IN subquery, a color
        /// used by many formulas still yields one row per PADRAOCOR row, and codes matching no
        /// formula add nothing.
        /// </summary>
        public List<DadosCadastro> _ObterCores(NpgsqlConnection conexao, string listaProdutosFinais)
        {
            List<DadosCadastro> l = new List<DadosCadastro>();

            // Each comma-separated code is trimmed of spaces, then of single quotes, then of
            // spaces again, so " 'A12', B7 " becomes ["A12", "B7"]; a null list is treated as
            // empty, giving one empty code instead of a NullReferenceException.
            string[] produtos = (listaProdutosFinais ?? "").Split(',').Select(codigo => codigo.Trim().Trim('\'').Trim()).ToArray();
            
            string Sql = @"
                   SELECT PAD_CODIGO_COR, PAD_DESCRICAO_PT 
                     FROM PADRAOCOR 
                    WHERE PAD_CODIGO_COR IN (SELECT FOR_CODIGO_COR
						                       FROM FORMULA 
						                      WHERE FOR_CODIGOREDUZIDO = ANY(@produtos)) ";
            using (var cmd = new NpgsqlCommand(Sql, conexao))
            {                
                // Npgsql sends the string array as a PostgreSQL text array, which the query tests
                // with = ANY, so the product codes are bound as a parameter rather than spliced
                // into the SQL text.
                cmd.Parameters.AddWithValue("produtos", produtos);

                NpgsqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    DadosCadastro dadosCadastro = new DadosCadastro();

                  
                    // Both columns are trimmed, so surrounding spaces stored in the table do not
                    // reach the output codes or descriptions.
                    dadosCadastro.CodigoExterno = dr.GetString(0).Trim();
                    dadosCadastro.Descricao = dr.GetString(1).Trim();

                    l.Add(dadosCadastro);
                }

                dr.Close();
            }

            return l;
        }
        /// <summary>
        /// Builds the full listing on a single connection in a fixed order: all EMBALAGEM items,
        /// then BASE, then CORANTE, then PRODUTO_FINAL, each group in the order its query returns
        /// rows.
        /// </summary>
        public List<ListaCadastroOutputItem> _ListarCadastrosRenner(DadosConexaoPostgreInput dados)
        {
            List<ListaCadastroOutputItem> ListaRetorno = new List<ListaCadastroOutputItem>();
            List<DadosCadastro> lstResultado;

            DBPostgreSQL db = new DBPostgreSQL();
            using NpgsqlConnection conexao = db.InicializarConexao(dados);

            //embalagens
            lstResultado = _ObterEmbalagens(conexao);

            // Packaging is the only group that carries a real Capacidade, taken from the package
            // content; its TipoComponente is a single space rather than a letter.
            foreach (DadosCadastro cadastro in lstResultado)
            {
                ListaCadastroOutputItem L = new ListaCadastroOutputItem();

                L.CodigoExterno = cadastro.CodigoExterno;
                L.DescricaoNome = cadastro.Descricao;
                L.Capacidade = cadastro.Capacidade;
                L.SistemaTintometrico = dados.SistemaTintometrico;
                L.TipoRegistro = "EMBALAGEM";
                L.TipoComponente = " ";
                L.ExigeFundoLoc = 0;

                ListaRetorno.Add(L);
            }

            // Base
            lstResultado = _ObterBases(conexao);
            // Bases, colorants and final products differ only in TipoRegistro and the
            // TipoComponente letter (B, C, P); all get Capacidade 0 and ExigeFundoLoc 0.
            foreach (DadosCadastro cadastro in lstResultado)
            {
                ListaCadastroOutputItem L = new ListaCadastroOutputItem();

                L.CodigoExterno = cadastro.CodigoExterno;
                L.DescricaoNome = cadastro.Descricao;
                L.Capacidade = 0;
                L.SistemaTintometrico = dados.SistemaTintometrico;
                L.TipoRegistro = "BASE";
                L.TipoComponente = "B";
                L.ExigeFundoLoc = 0;

                ListaRetorno.Add(L);
            }

            //corantes

            lstResultado = _ObterCorantes(conexao);

            foreach (DadosCadastro cadastro in lstResultado)
            {
                ListaCadastroOutputItem L = new ListaCadastroOutputItem();

                L.CodigoExterno = cadastro.CodigoExterno;
                L.DescricaoNome = cadastro.Descricao;
                L.Capacidade = 0;
                L.SistemaTintometrico = dados.SistemaTintometrico;
                L.TipoRegistro = "CORANTE";
                L.TipoComponente = "C";
                L.ExigeFundoLoc = 0;

                ListaRetorno.Add(L);
            }

            //produtos Finais

            lstResultado = _ObterProdutosFinais(conexao);

            foreach (DadosCadastro cadastro in lstResultado)
            {
                ListaCadastroOutputItem L = new ListaCadastroOutputItem();

                L.CodigoExterno = cadastro.CodigoExterno;
                L.DescricaoNome = cadastro.Descricao;
                L.Capacidade = 0;
                L.SistemaTintometrico = dados.SistemaTintometrico;
                L.TipoRegistro = "PRODUTO_FINAL";
                L.TipoComponente = "P";
                L.ExigeFundoLoc = 0;

                ListaRetorno.Add(L);
            }

            return ListaRetorno;
        }

        /// <summary>
        /// Reads every packaging row with no filter or ORDER BY, so the order is whatever the
        /// database returns.
        /// </summary>
        public List<DadosCadastro> _ObterEmbalagens(NpgsqlConnection conexao)
        {
            List<DadosCadastro> lr = new List<DadosCadastro>();

            using (var cmd = new NpgsqlCommand("select emb_id_embalagem, emb_descricao, emb_conteudo from embalagem", conexao))
            {               
                NpgsqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    DadosCadastro p = new DadosCadastro();

                    // The integer id becomes the external code as text, for example 12 becomes
                    // "12"; the description is taken untrimmed.
                    p.CodigoExterno  = dr.GetInt32(0).ToString();
                    p.Descricao = dr.GetString(1);
                    p.Capacidade = dr.GetDouble(2);

                    lr.Add(p);

                }

                dr.Close();
                 
            }

            return lr;
        }

        /// <summary>
        /// The inner join to produto by reduced code leaves out a base with no matching product and
        /// repeats a base once per matching product; rows come ordered by base code.
        /// </summary>
        public List<DadosCadastro> _ObterBases(NpgsqlConnection conexao)
        {
            List<DadosCadastro> lr = new List<DadosCadastro>();

            
            using (var cmd = new NpgsqlCommand("SELECT b.bas_codigo, b.bas_descricao, p.pro_descricao FROM base b JOIN produto p on b.bas_codigoreduzido = p.pro_codigoreduzido order by b.bas_codigo", conexao))
            {
                NpgsqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    DadosCadastro p = new DadosCadastro();

                    p.CodigoExterno = dr.GetString(0).Trim();
                    // The description puts the product description first, then the base
                    // description, each trimmed and joined by one space: product "Esmalte" and
                    // base "Base P" give "Esmalte Base P".
                    p.Descricao= dr.GetString(2).Trim() + " " + dr.GetString(1).Trim() ;
                       
                    lr.Add(p);  
                }

                dr.Close();
            }

            return lr;     
        }

        /// <summary>
        /// Colorants come in id_corante order; unlike bases and colors, code and description are
        /// kept untrimmed.
        /// </summary>
        public List<DadosCadastro> _ObterCorantes(NpgsqlConnection conexao)
        {
            List<DadosCadastro> lr = new List<DadosCadastro>();


            using (var cmd = new NpgsqlCommand("SELECT codigo, descricao FROM corante order by id_corante", conexao))
            {                
                NpgsqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    DadosCadastro p = new DadosCadastro();

                    p.CodigoExterno = dr.GetString(0);
                    p.Descricao= dr.GetString(1);
                       
                    lr.Add(p);   


                }

                dr.Close();
            }

            return lr;
        }

        /// <summary>
        /// Every produto row, ordered by its reduced code, which is the same code that _ObterCores
        /// and FormulasRenner match against ListaProdutosFinais; code and description are kept
        /// untrimmed.
        /// </summary>
        public List<DadosCadastro> _ObterProdutosFinais(NpgsqlConnection conexao)
        {
            List<DadosCadastro> lr = new List<DadosCadastro>();


            using (var cmd = new NpgsqlCommand("SELECT pro_codigoreduzido, pro_descricao FROM produto order by pro_codigoreduzido", conexao))
            {                
                NpgsqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    DadosCadastro p = new DadosCadastro();

                    p.CodigoExterno = dr.GetString(0);
                    p.Descricao= dr.GetString(1);
                       
                    lr.Add(p);     
                }

                dr.Close();               
            }

            return lr;
        }
    }
}
