using System.Collections.Generic;
using static Enterprise.UseCases.LGPD.BuscarDadosComunicacao;

namespace Enterprise.UseCases.LGPD.Contratos
{
    /// <summary>
    /// Dados pessoais encontrados para um CPF (GET /api/ConsultasLGPD/{cpf}).
    /// BaseLegal traz as notas fiscais do período de guarda obrigatória (impedem a anonimização).
    /// </summary>
    public class LGPDOutput
    {
        public List<string> Nomes { get; set; } = new List<string>();
        public List<BuscarEnderecosOutput> Enderecos { get; set; } = new List<BuscarEnderecosOutput>();
        public List<BuscarDadosComunicacaoOutput> DadosComunicacao { get; set; } = new List<BuscarDadosComunicacaoOutput>();
        public List<BuscarOutrosDadosOutput> OutrosDados { get; set; } = new List<BuscarOutrosDadosOutput>();
        public List<BuscarBaseLegalOutput> BaseLegal { get; set; } = new List<BuscarBaseLegalOutput>();
    }

    /// <summary>
    /// Dados do relatório LGPD (GET /api/ConsultasLGPD/{cpf}/relatorio).
    /// </summary>
    public class GerarRelatorioLGPDInput
    {
        public string NomeUsuario { get; set; }
        public string Empresa { get; set; }
        public string Filial { get; set; }
        public string Cpf { get; set; }
        public string DataAtual { get; set; }

        /// <summary>Nomes encontrados, separados por " | ".</summary>
        public string Nomes { get; set; }
        public List<BuscarEnderecosOutput> Enderecos { get; set; }
        public List<BuscarDadosComunicacaoOutput> DadosComunicacao { get; set; }
        public List<BuscarOutrosDadosOutput> OutrosDados { get; set; }
        public List<BuscarBaseLegalOutput> BaseLegal { get; set; }
    }

    public class GerarRelatorioLGPDOutput
    {
        public byte[] BytesRelatorio { get; set; }

        /// <summary>Caminho do arquivo gerado (o nome dele é o nome do download).</summary>
        public string EnderecoArquivoDocGerado { get; set; }
    }
}
