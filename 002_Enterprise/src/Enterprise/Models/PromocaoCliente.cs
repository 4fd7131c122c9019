/*
 * Links a promotion to a registered customer by their ids, with navigation properties to both.
 */
using System;

namespace Enterprise.Models
{
    public class PromocaoCliente
    {
        public int Id { get; set; }
        public int OidPromocao { get; set; }
        public int OidCliente { get; set; }
        public ClienteCadastrado ClienteCadastrado { get; set; }
        public Promocao Promocao { get; set; }
    }
}
