/*
 * Key/text pair, Chave and Texto, stored per Oid.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Enterprise.Models
{
    public class ControleDeObjetos
    {
        /// <summary>
        /// [Key] makes Oid the primary key.
        /// </summary>
        [Key]
        public int Oid { get; set; }
        public string Chave { get; set; }
        public string Texto { get; set; }
    }
}
