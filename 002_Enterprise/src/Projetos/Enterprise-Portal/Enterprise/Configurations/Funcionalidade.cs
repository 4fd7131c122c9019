/*
 * Property-only record with code, description and acronym, tied to a Modulo through CodigoModulo
 * and holding a collection of Acao.
 */
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Funcionalidade
    {
        public int Codigo { get; set; }
        public string Descricao { get; set; }
        public string Sigla { get; set; }
        public int CodigoModulo { get; set; }
        public Modulo Modulo { get; set; }
        public ICollection<Acao> Acoes { get; set; }
    }
}
