/*
 * Module with code, internal and display names, description and its Funcionalidades list, which
 * stays null until something assigns it.
 */
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Modulo
    {
        public int Codigo { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public string NomeApresentacao { get; set; }
        public List<Funcionalidade> Funcionalidades { get; set; }
    }
}
