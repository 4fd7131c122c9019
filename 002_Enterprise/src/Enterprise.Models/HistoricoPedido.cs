/*
 * Defines the stored history entry for a sales order and fills its defaults. DefinirValoresPadrao
 * turns blank text into empty strings, stamps the current time and adopts the logged user's Oid,
 * then calls the BaseTabela version last. TratarLimitesDeCampos cuts Historico to 254 characters.
 */
#region Usings
using Enterprise.Web;
using System;
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

#endregion

namespace Enterprise.Models
{
    public class HistoricoPedido : BaseTabela
    {
        public int Oid {                   get; set; }
        public DateTime? Data {            get; set; }
        public string CodigoFilial {       get; set; }
        public int NumeroPedido {          get; set; }
        public int OidUsuario {            get; set; }
        public string CodigoSenhaLiberacao { get; set; }
        public string SituacaoVenda {       get; set; }
        public int SituacaoConferencia {   get; set; }
        public string TipoLiberacao {      get; set; }
        public string Historico {           get; set; }
        public string CodigoVendedor {      get; set; }

        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext? dbContext = null)
        {
            // Takes the logged user's Oid only when none is set yet. An Oid of 7 or below 1 is
            // never copied, so in that case OidUsuario stays 0.
            if (OidUsuario == 0 && usuario != null && usuario.OidUsuario > 0 && usuario.OidUsuario != 7) OidUsuario = usuario.OidUsuario.Value;
            if (string.IsNullOrWhiteSpace(CodigoFilial)) CodigoFilial = string.Empty;
            if (string.IsNullOrWhiteSpace(CodigoSenhaLiberacao)) CodigoSenhaLiberacao = string.Empty;
            if (string.IsNullOrWhiteSpace(SituacaoVenda)) SituacaoVenda = string.Empty;
            if (string.IsNullOrWhiteSpace(TipoLiberacao)) TipoLiberacao = string.Empty;
            if (string.IsNullOrWhiteSpace(Historico)) Historico = string.Empty;
            if (string.IsNullOrWhiteSpace(CodigoVendedor)) CodigoVendedor = string.Empty;
            // Uses local machine time, not the database clock. A default DateTime counts as unset.
            if (Data == null || Data == DateTime.MinValue) Data = DateTime.Now;
            base.DefinirValoresPadrao(usuario, dbContext);
        }

        protected override void TratarLimitesDeCampos()
        {
            // Example: a 300-character note keeps its first 254 characters.
            if (Historico.Length > 254) Historico = Historico.Substring(0, 254);
        }
    }
}
