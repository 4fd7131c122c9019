/*
 * Plain data class with no logic. It holds two address sets side by side: fields suffixed Entrega,
 * and unsuffixed ones such as Logradouro, Bairro and Cep. Nothing copies one set into the other.
 * DataSaida, DataPrevisaoEntrega, both notification flags and CodigoEnderecoEntrega are nullable,
 * so unset differs from false or zero. ImprimeDataSaida is a string, not a bool.
 */
using System;

namespace Enterprise.Models
{
    public class ComplementoNotaFiscalFaturamento
    {
        public int NumeroDeOrdem { get; set; }
        public string RazaoSocial { get; set; }
        public string Cgc { get; set; }
        public string EnderecoEntrega { get; set; }
        public string BairroEntrega { get; set; }
        public string CidadeEntrega { get; set; }
        public string EstadoEntrega { get; set; }
        public string CepEntrega { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        public string Telefone { get; set; }
        public string Cidade { get; set; }
        public string Estado { get; set; }
        public string Placa { get; set; }
        public string Endereco { get; set; }
        public string Observacao { get; set; }
        public DateTime? DataPrevisaoEntrega { get; set; }
        public bool? ReceberNotificacaoWhatsapp { get; set; }
        public bool? ReceberNotificacaoEmail { get; set; }
        public string Celular { get; set; }
        public DateTime? DataSaida { get; set; }
        public string ImprimeDataSaida { get; set; }
        public int? CodigoEnderecoEntrega { get; set; }
        public string InscricaoEstadual { get; set; }
        public TipoPessoa TipoPessoa { get; set; }
    }
}
