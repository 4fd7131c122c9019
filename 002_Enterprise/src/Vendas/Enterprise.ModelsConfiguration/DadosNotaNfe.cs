/*
 * Holds the data of one invoice as settable properties with no logic of their own: recipient name,
 * address and contact, issue and exit dates, number and series, emission type, PIS and COFINS
 * bases, rates and values, and additional notes for the tax authority.
 */
using System;

namespace Enterprise.Models
{
    public class DadosNotaNfe
    {
        public int NumeroDeOrdem { get; set; }
        public string CodigoMunicipioDestinatario { get; set; }
        public string CNPJ { get; set; }
        public string Cnpjd { get; set; }
        public string NomeDestinatario { get; set; }
        public string NumeroDestinatario { get; set; }
        public string LogradouroDestinatario { get; set; }
        public string BairroDestinatario { get; set; }
        public string CEP { get; set; }
        public string CepDestinatario { get; set; }
        public string UFDestinatario { get; set; }
        public string MunicipioDestinatario { get; set; }
        public string ComplementoDestinatraio { get; set; }
        /// <summary>
        /// Telefone is a decimal, so a number with leading zeros loses them once stored here.
        /// </summary>
        public decimal? Telefone { get; set; }
        public string Email { get; set; }
        public string LogoDanfe { get; set; }
        public int TipoNota { get; set; }
        public decimal QuantidadeBCMonoRet { get; set; }
        public decimal ValorICMSMonoRET { get; set; }
        /// <summary>
        /// Nullable, so an unset presence indicator reads null instead of the enum's default
        /// member.
        /// </summary>
        public IndicadorPresenca? IndicadorPresenca { get; set; }
        public string CRT { get; set; }
        public DateTime? DataSaida { get; set; }
        /// <summary>
        /// HoraSaida is a DateTime like DataSaida, so the time of exit travels inside a full date
        /// value.
        /// </summary>
        public DateTime? HoraSaida { get; set; }
        public decimal? TipoEmissao { get; set; }
        public DateTime? DataEmissao { get; set; }
        public decimal? Nnf { get; set; }
        public decimal? Serie { get; set; }
        /// <summary>
        /// These PIS and COFINS fields are non-nullable decimals, so an unset one reads 0 rather
        /// than null.
        /// </summary>
        public decimal ValorBaseCalculoPIS { get; set; }
        public decimal AliquotaPIS { get; set; }
        public decimal ValorPIS { get; set; }
        public decimal ValorBaseCalculoCOFINS { get; set; }
        public decimal AliquotaCOFINS { get; set; }
        public decimal ValorCOFINS { get; set; }
        public string InformacoesAdicionaisInteresseFisco { get; set; }
    }
}
