/*
 * User group permissions for one system code. It holds a system permission and, for each area
 * (cadastros, tabelas, movimentos, relatórios, consultas, utilitários, adicionais), a Permissoes
 * string alongside a ChaveConferencia string. All values are plain strings, and this class parses
 * none of them.
 */
using System;

namespace Enterprise.Models
{
    public class GrupoUsuario
    {
        public string Grupo { get; set; }
        public string CodigoSistema { get; set; }
        public string PermissaoSistema { get; set; }
        public string PermissoesCadastros { get; set; }
        public string PermissoesTabelas { get; set; }
        public string PermissoesMovimentos { get; set; }
        public string PermissoesRelatorios { get; set; }
        public string PermissoesConsultas { get; set; }
        public string PermissoesUtilitarios { get; set; }
        public string PermissoesAdicionais { get; set; }
        public string ChaveConferenciaRelatorios { get; set; }
        public string ChaveConferenciaConsultas { get; set; }
        public string ChaveConferenciaMovimentos { get; set; }
        public string ChaveConferenciaCadastros { get; set; }
        public string ChaveConferenciaTabelas { get; set; }
        public string ChaveConferenciaUtilitarios { get; set; }
        public string ChaveConferenciaAdicionais { get; set; }
    }
}
