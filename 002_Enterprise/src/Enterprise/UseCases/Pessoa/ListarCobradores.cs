using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Pessoa
{
    /// <summary>
    /// Busca todos os Cobradores que estão Ativos.
    /// </summary>
    public record ListarCobradoresInput
    {
        /// <summary>
        /// Informar alguma parte do nome para filtrar.
        /// </summary>
        public string Nome { get; set; }
    }

    /// <summary>
    /// Busca todos os Cobradores que estão Ativos.
    /// </summary>
    public record ListarCobradoresOutput
    {
        /// <summary>
        /// Each result carries only the person's Oid and Nome, enough to identify and list a
        /// Cobrador.
        /// </summary>
        public int Oid { get; set; }
        public string Nome { get; set; }
    }
}
