/*
 * Records a status assignment: user Oid, status Oid and item Oid, with an optional Mudanca
 * date-time.
 */
using System;

namespace Enterprise.Models
{
    public class StatusItem
    {
        public int Oid { get; set; }
        public int OidUsuario { get; set; }
        public int OidStatus { get; set; }
        public int OidItem { get; set; }
        public DateTime? Mudanca { get; set; }
    }
}
