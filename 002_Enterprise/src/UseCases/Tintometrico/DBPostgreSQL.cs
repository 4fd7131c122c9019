using Enterprise.UseCases.Tintometrico.Contratos;
using Npgsql;

namespace Enterprise.UseCases.Tintometrico
{
    /// <summary>
    /// Conexão com os bancos PostgreSQL dos sistemas tintométricos (Renner, Qualyvinil).
    /// </summary>
    public class DBPostgreSQL
    {
        /// <summary>
        /// Monta a string de conexão a partir dos dados informados e devolve a conexão já aberta.
        /// Quem chama deve fechar (Dispose) a conexão.
        /// </summary>
        public NpgsqlConnection InicializarConexao(DadosConexaoPostgreInput dados)
        {
            var construtor = new NpgsqlConnectionStringBuilder
            {
                Host = dados.Servidor,
                Database = dados.NomeBancoDados,
                Username = dados.NomeUsuario,
                Password = dados.SenhaUsuario
            };

            if (int.TryParse(dados.Porta, out var porta) && porta > 0)
                construtor.Port = porta;

            var conexao = new NpgsqlConnection(construtor.ConnectionString);
            conexao.Open();

            return conexao;
        }
    }
}
