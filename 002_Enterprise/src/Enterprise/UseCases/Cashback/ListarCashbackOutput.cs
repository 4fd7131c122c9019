/*
 * Wraps one page of cashback control records as the result of a listing.
 */
using System.Text.Json.Serialization;
using Enterprise.Models;
using Enterprise.DB.Utils;

namespace Enterprise.UseCases.Cashback
{
    public record ListarCashbackOutput
    {
        public PagedResult<ControleCashback> ControleCashback { get; set; }
    }
}
