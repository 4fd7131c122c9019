namespace Enterprise.Utils
{
    // Códigos de erro padrão do sistema (tabela de mensagens de erro), como objetos com Value
    public sealed class ErrosPadraoEnum
    {
        private ErrosPadraoEnum(string value) { Value = value; }

        public string Value { get; }

        // Erro de validação da API: a mensagem recebe o texto em %mensagem
        public static readonly ErrosPadraoEnum E000A = new ErrosPadraoEnum(Constantes.CodigoErroSistemaApi);
    }
}
