/*
 * Data holder with no logic: product codes, a DigitoVerificador and ten TextoTecnico fields. The
 * members are declared alphabetically, so TextoTecnico10 appears before TextoTecnico2; don't rely
 * on declaration order for the text sequence.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class ProdutoGesCad
    {
        public string CodigoInterno { get; set; }
        public string CodigoProduto { get; set; }
        public string DigitoVerificador { get; set; }
        public string TextoTecnico { get; set; }
        public string TextoTecnico10 { get; set; }
        public string TextoTecnico2 { get; set; }
        public string TextoTecnico3 { get; set; }
        public string TextoTecnico4 { get; set; }
        public string TextoTecnico5 { get; set; }
        public string TextoTecnico6 { get; set; }
        public string TextoTecnico7 { get; set; }
        public string TextoTecnico8 { get; set; }
        public string TextoTecnico9 { get; set; }
    }
}
