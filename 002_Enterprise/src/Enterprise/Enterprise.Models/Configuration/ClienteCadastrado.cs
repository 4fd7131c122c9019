/*
 * Plain data holder for a registered client's code, names, CPF/CNPJ and category Oid, with no
 * logic.
 */
using System;

namespace Enterprise.Models
{
    public class ClienteCadastrado
    {
        public int Id { get; set; }
        public string CodigoCliente { get; set; }
        public string Nome { get; set; }
        public string RazaoSocial { get; set; }
        public string CPFCNPJ { get; set; }
        public int CategoriaOid { get; set; }
    }
}
