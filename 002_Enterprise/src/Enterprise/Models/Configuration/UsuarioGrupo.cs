/*
 * Plain data class pairing a UsuarioOid int with a GrupoUsuario string.
 */
using System;

namespace Enterprise.Models
{
    public class UsuarioGrupo
    {
        public int UsuarioOid { get; set; }
        public string GrupoUsuario { get; set; }
    }
}
