/*
 * Reads six general parameters, each with a separate ObterParametros call fixed to item 1, and
 * returns them as the single developer-company entry. A parameter that is missing, has no value or
 * fails to load comes back as an empty string, so only an exception makes the result fail.
 */
using System;
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;

namespace Enterprise.UseCases.OperadorCaixa
{
    /// <summary>
    /// Identificação da empresa desenvolvedora do PAF-NFC-e (registros Z2/Z3 e W2/W3): CNPJ, inscrições, razão social,
    /// nome comercial e versão do programa. Os dados vêm dos parâmetros gerais (item 1) PAFNFCE_DESENVOLVEDORA_*;
    /// parâmetro ausente sai em branco.
    /// </summary>
    public class PAFNFCeListarIdentificacaoEmpresaDesenvolvedora
    {
        /// <summary>
        /// Internal parameter names. _ObterParametro looks up each of them with OidItem 1.
        /// </summary>
        public const string CNPJ = "PAFNFCE_DESENVOLVEDORA_CNPJ";
        public const string INSCRICAO_ESTADUAL = "PAFNFCE_DESENVOLVEDORA_INSCRICAO_ESTADUAL";
        public const string INSCRICAO_MUNICIPAL = "PAFNFCE_DESENVOLVEDORA_INSCRICAO_MUNICIPAL";
        public const string RAZAO_SOCIAL = "PAFNFCE_DESENVOLVEDORA_RAZAO_SOCIAL";
        public const string NOME_COMERCIAL = "PAFNFCE_DESENVOLVEDORA_NOME_COMERCIAL";
        public const string VERSAO = "PAFNFCE_DESENVOLVEDORA_VERSAO";

        public ResultadoOperacao<PAFNFCeListarIdentificacaoEmpresaDesenvolvedoraOutput> Executar(int oidFilial, EnterpriseDBContext dbContext)
        {
            try
            {
                // Desenvolvedora always holds exactly one entry when this succeeds.
                return ResultadoOperacao<PAFNFCeListarIdentificacaoEmpresaDesenvolvedoraOutput>.Sucesso(new PAFNFCeListarIdentificacaoEmpresaDesenvolvedoraOutput
                {
                    Desenvolvedora = new List<EmpresaDesenvolvedoraOutput>
                    {
                        new EmpresaDesenvolvedoraOutput
                        {
                            // Each field makes its own database lookup, so building the entry
                            // costs six parameter reads.
                            Cnpj = _ObterParametro(CNPJ, dbContext),
                            InscricaoEstadual = _ObterParametro(INSCRICAO_ESTADUAL, dbContext),
                            InscricaoMunicipal = _ObterParametro(INSCRICAO_MUNICIPAL, dbContext),
                            RazaoSocial = _ObterParametro(RAZAO_SOCIAL, dbContext),
                            NomeComercial = _ObterParametro(NOME_COMERCIAL, dbContext),
                            VersaoPAFNFCe = _ObterParametro(VERSAO, dbContext)
                        }
                    }
                });
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<PAFNFCeListarIdentificacaoEmpresaDesenvolvedoraOutput>.Obter(e);
            }
        }

        private static string _ObterParametro(string nomeInterno, EnterpriseDBContext dbContext)
        {
            // OidItem is fixed at 1 whatever oidFilial is. suppressError is set, and the status is
            // checked below instead.
            var resultado = new ObterParametros().Executar(new ObterParametroInput
            {
                NomeInterno = nomeInterno,
                OidItem = 1
            }, dbContext, true, suppressError: true);

            // A non-success status or a null value gives an empty string. Values are trimmed, so "
            // 123 " becomes "123".
            return resultado.Status == StatusOperacao.SUCESSO ? resultado.Resultado?.Valor?.Trim() ?? string.Empty : string.Empty;
        }
    }

    public record PAFNFCeListarIdentificacaoEmpresaDesenvolvedoraOutput
    {
        public List<EmpresaDesenvolvedoraOutput> Desenvolvedora { get; set; }
    }

    public record EmpresaDesenvolvedoraOutput
    {
        public string Cnpj { get; set; }
        public string InscricaoEstadual { get; set; }
        public string InscricaoMunicipal { get; set; }
        public string RazaoSocial { get; set; }
        public string NomeComercial { get; set; }
        public string VersaoPAFNFCe { get; set; }
    }
}
