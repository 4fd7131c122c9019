using System.Collections.Generic;

namespace Enterprise.UseCases.Mensageria
{
    public class DispararMensageriaOutput
    {
        public int TotalItensEncontrados { get; set; }

        public int ItensProcessados { get; set; }

        public int ItensComSucesso { get; set; }

        public int ItensComErro { get; set; }

        public int ItensEmReenvioInteligente { get; set; }

        public int ItensIgnoradosJanelaSilencio { get; set; }

        public List<DispararMensageriaItemOutput> Resultados { get; set; }
    }
}
