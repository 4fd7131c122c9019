namespace Enterprise.UseCases.Mensageria
{
    public class DispararMensageriaItemOutput
    {
        public int IdControleMensageria { get; set; }

        public string Canal { get; set; }

        public string StatusAnterior { get; set; }

        public string StatusAtual { get; set; }

        public bool Sucesso { get; set; }

        public bool Erro { get; set; }

        public bool ReenvioInteligente { get; set; }

        public bool IgnoradoJanelaSilencio { get; set; }

        public string Mensagem { get; set; }
    }
}
