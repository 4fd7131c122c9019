namespace Enterprise.UseCases.MonitorImpressaoDanfe
{
    /// <summary>
    /// Representa um item de nota na fila.
    /// </summary>
    public record ItemFilaImpressaoDanfe
    {
        /// <summary>Filial da nota</summary>
        public string Filial { get; set; }
        
        /// <summary>Número original (sequência da GetLoteSeq)</summary>
        public int NumOrd { get; set; }

        /// <summary>Código do formato selecionado (ex.: DANFE, DANFE_BLQ, DANFE_ESCP2)</summary>
        public string Formato { get; set; }
        /// <summary>Impressora destino selecionada</summary>
        public string ImpressoraDestino { get; set; }
        /// <summary>Origem selecionada</summary>
        public string Origem { get; set; }

        /// <summary>Número da nota (apenas o número, sem a série)</summary>
        public string NumNota { get; set; }

        /// <summary>Série da nota</summary>
        public string Serie { get; set; }

        /// <summary>Descrição do formato selecionado (apenas para exibição na lista)</summary>
        public string DescricaoFormato { get; set; }
        /// <summary>Descrição da origem selecionada (apenas para exibição na lista)</summary>
        public string DescricaoOrigem { get; set; }
    }
}
