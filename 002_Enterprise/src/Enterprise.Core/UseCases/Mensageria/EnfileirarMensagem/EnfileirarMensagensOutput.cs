using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Enterprise.UseCases.Mensageria
{
    /// <summary>
    /// Summary of a batch enqueue. Nothing in this class keeps the four counters consistent with
    /// each other or with Resultados.
    /// </summary>
    public class EnfileirarMensagensOutput
    {
        /// <summary>
        /// Identificador único da requisição (do método Normalmente chamado por api de webhook ou job).
        /// Usado apenas para fins de log
        /// </summary>
        public string RequestId { get; set; }

        public int TotalItens { get; set; }
        public int ItensProcessados { get; set; }
        public int ItensComSucesso { get; set; }
        public int ItensComErro { get; set; }

        public List<EnfileirarMensagemResultadoOutput> Resultados { get; set; }
    }

    public class EnfileirarMensagemResultadoOutput
    {
        public int Indice { get; set; }
        public string NomeInternoEvento { get; set; }

        /// <summary>
        /// Status is free text rather than an enum, so producer and reader must agree on the exact
        /// strings.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Pode dar mais de um caso o evento seja para um canal e as outras regras de envio tenham o mesmo
        /// evento em outro nome interno.
        /// </summary>
        public List<EnfileirarMensagemCanalRegistroOutput> IdsControleMensageria { get; set; }

        public string Mensagem { get; set; }
    }

    public class EnfileirarMensagemCanalRegistroOutput
    {
        public string Canal { get; set; }
        /// <summary>
        /// Id is an int, so an unset value reads as zero, never null.
        /// </summary>
        public int Id { get; set; }
    }
}
