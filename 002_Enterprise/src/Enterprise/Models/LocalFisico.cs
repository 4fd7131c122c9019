/*
 * Physical location identified by text code and class, with an analytic flag, a depot branch code,
 * and flags for blocked withdrawal, restriction and reserve.
 */
using System;

namespace Enterprise.Models
{
    public class LocalFisico
    {
        public string Codigo { get; set; }
        public string Classe { get; set; }
        public string Descricao { get; set; }
        public bool Analitico { get; set; }
        public string CodigoFilialDeposito { get; set; }
        public bool BloqueiaRetirada { get; set; }
        public bool Restrito { get; set; }
        public bool Reserva { get; set; }
    }
}
