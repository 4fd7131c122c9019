/*
 * Property-only branch record with CNPJ, company and branch codes, a name, an Empresa object with
 * its key EmpresaOid, and a string setting.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.Models
{
    public class Filial
    {
        public string Cnpj { get; set; }
        public string CodigoEmpresa { get; set; }
        public string CodigoFilial { get; set; }
        public Empresa Empresa { get; set; }
        public int EmpresaOid { get; set; }
        public string Nome { get; set; }
        public string OBTER_ENDERECO_PELO_CEP { get; set; }
        public int Oid { get; set; }
    }
}
