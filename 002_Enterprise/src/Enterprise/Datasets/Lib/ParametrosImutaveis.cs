namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Dados fixos de uma emissão de relatório (cabeçalho e usuário), montados por ObterDadosImutaveisRelatorio.
    /// </summary>
    public class ParametrosImutaveis
    {
        public string NomeCliente { get; set; }
        public string NomeUsuario { get; set; }
        public string NomeFilial { get; set; }
        public string NomeSistema { get; set; }
        public string VersaoSistema { get; set; }

        /// <summary>
        /// Logotipo do cliente codificado em base64.
        /// </summary>
        public string LogoMarcaCliente { get; set; }

        public int OidUsuario { get; set; }
        public int OidFilial { get; set; }
        public int OidEmpresa { get; set; }
    }
}
