using System;

namespace Enterprise.UseCases.ControleIntegracao
{
    /// <summary>
    /// Use Case Input DTO: Listar Controles de Integração;
    /// Recebe:
    ///     Filtros para busca de controles de integração.
    /// E devolve:
    ///     Lista paginada de controles de integração.
    /// </summary>
    public record ListarControlesIntegracoesInput
    {
        public int? OidIntegracao { get; set; }
        /// <summary>
        /// Not nullable, so when it is omitted it arrives as 0 and fails validation.
        /// </summary>
        public int OidOperacao { get; set; }
        public int? OidStatus { get; set; }
        public string ChavePrimaria { get; set; }
        public string ChaveRelacionada { get; set; }
        public DateTime? DataStatusInicial { get; set; }
        /// <summary>
        /// The whole final day is included in the filter.
        /// </summary>
        public DateTime? DataStatusFinal { get; set; }
        /// <summary>
        /// When null, 10 is used, and the page number defaults to 1.
        /// </summary>
        public int? TamanhoPagina { get; set; }
        public int? NumeroPagina { get; set; }
    }
}
