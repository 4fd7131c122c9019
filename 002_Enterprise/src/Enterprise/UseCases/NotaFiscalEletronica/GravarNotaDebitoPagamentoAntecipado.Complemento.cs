using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.NotaFiscalEletronica
{
    /// <summary>
    /// Partes da nota de débito de pagamento antecipado (entrega futura) usadas pelas consultas e pela gravação:
    /// endereço do cliente e de entrega, o TPO configurado no parâmetro e a leitura das integrações desse TPO.
    /// </summary>
    public partial class GravarNotaDebitoPagamentoAntecipado
    {
        private partial record Cliente
        {
            public string Endereco { get; set; }
            public string Numero { get; set; }
            public string Bairro { get; set; }
            public string Cidade { get; set; }
            public string Estado { get; set; }
            public string Cep { get; set; }
            public string Complemento { get; set; }
        }

        private record EnderecoEntrega
        {
            public int Oid { get; set; }
            public string Endereco { get; set; }
            public string Numero { get; set; }
            public string Bairro { get; set; }
            public string Cidade { get; set; }
            public string Estado { get; set; }
            public string Cep { get; set; }
        }

        /// <summary>
        /// TPO do parâmetro (OID ou número da hierarquia); nulo quando o parâmetro não foi configurado.
        /// </summary>
        private static Tpo _LocalizarTpo(string valorParametro, EnterpriseDBContext dbContext)
        {
            if (string.IsNullOrWhiteSpace(valorParametro))
                return null;

            var valor = valorParametro.Trim();
            var consulta = int.TryParse(valor, out var tpoOid)
                ? dbContext.TPOs.AsNoTracking().Where(p => p.Oid == tpoOid)
                : dbContext.TPOs.AsNoTracking().Where(p => p.HierarquiaNumero == valor);

            return consulta
                .Select(p => new Tpo
                {
                    Oid = p.Oid,
                    HierarquiaNumero = p.HierarquiaNumero.TrimEnd(),
                    HierarquiaMascara = p.HierarquiaMascara.TrimEnd()
                })
                .FirstOrDefault();
        }

        /// <summary>
        /// Valores das integrações do TPO que a nota de débito lê (ver CarregarNaturezaOperacao).
        /// </summary>
        private class ObterIntegracaoTpo
        {
            public ResultadoOperacao<Dictionary<CodigosTpoIntegracao, string>> Executar(Tpo tpo, EnterpriseDBContext dbContext)
            {
                return CarregarNaturezaOperacao((tpo, dbContext));
            }
        }
    }
}
