/*
 * Request and response records: the input carries an order number and operation code, the output a
 * result flag.
 */
using Npgsql;
using Enterprise;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Tributacao
{
    // Comandos //

    public record GerarDadosTributosNFCeInput 
    {
        public int NumeroOrdem { get; set; }

        /// <summary>
        /// Defaults to "E" when left unset.
        /// </summary>
        public string Operacao { get; set; } = "E";
    }

    // Respostas //

    public record GerarDadosTributosNFCeOutput
    {
        /// <summary>
        /// Stays false unless set.
        /// </summary>
        public bool Resultado { get; set; } = false;
    }
}
