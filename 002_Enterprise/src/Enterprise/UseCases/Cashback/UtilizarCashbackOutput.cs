/*
 * Carries the client's cashback control record after an amount is applied.
 */
using System.Text.Json.Serialization;
using Enterprise.Models;
using Enterprise.DB.Utils;

namespace Enterprise.UseCases.Cashback
{
    public record UtilizarCashbackOutput
    {
        public ControleCashback ControleCashback { get; set; }
    }
}
