/*
 * Result shapes for a listing of issued DAVs: an outer record wraps a list, and each entry holds a
 * DAV's number, date, title, value, customer name and CPFCNPJ text.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.OperadorCaixa
{
    public record PAFNFCeListarDAVEmitidosOutput
    {
        public List<DAVEmitidosOutput> DavEmitidos { get; set; } 
    }

    public record DAVEmitidosOutput
    {
        public string NumeroDAV { get; set; }

        public DateTime DataDAV { get; set; }

        public string TituloDAV { get; set; }

        public decimal ValorDAV { get; set; }

        public string NomeClienteDAV { get; set; }

        public string CPFCNPJDAV { get; set; }

    }
}
