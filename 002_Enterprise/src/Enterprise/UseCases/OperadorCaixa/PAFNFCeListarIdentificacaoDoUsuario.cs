/*
 * Takes the branches returned by PAFNFCeListarFiliaisComRazaoSocial for the given branch and
 * copies only their CNPJ, state and municipal registrations and company name into the user
 * identification list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Utils;

namespace Enterprise.UseCases.OperadorCaixa
{
    /// <summary>
    /// Identificação do usuário do PAF-NFC-e (registros Z1/W1): a filial que emite, com CNPJ, inscrições e razão social.
    /// São os mesmos dados de <see cref="PAFNFCeListarFiliaisComRazaoSocial"/>.
    /// </summary>
    public class PAFNFCeListarIdentificacaoDoUsuario
    {
        public ResultadoOperacao<PAFNFCeListarIdentificacaoDoUsuarioOutput> Executar(int oidFilial, EnterpriseDBContext dbContext)
        {
            try
            {
                var filiais = new PAFNFCeListarFiliaisComRazaoSocial().Executar(oidFilial, dbContext);

                // A failed lookup is passed on as a failure with the same Erro.
                if (filiais.Status != StatusOperacao.SUCESSO)
                {
                    return ResultadoOperacao<PAFNFCeListarIdentificacaoDoUsuarioOutput>.Falha(filiais.Erro);
                }

                // One identification entry is made per branch returned, so an empty branch list
                // gives an empty Usuario.
                return ResultadoOperacao<PAFNFCeListarIdentificacaoDoUsuarioOutput>.Sucesso(new PAFNFCeListarIdentificacaoDoUsuarioOutput
                {
                    Usuario = filiais.Resultado.Filiais.Select(p => new IdentificacaoDoUsuarioOutput
                    {
                        Cnpj = p.Cnpj,
                        InscricaoEstadual = p.InscricaoEstadual,
                        InscricaoMunicipal = p.InscricaoMunicipal,
                        RazaoSocial = p.RazaoSocial
                    }).ToList()
                });
            }
            catch (Exception e)
            {
                // Any exception, including one from reading a null Resultado, becomes a failed
                // result through ObterResultadoOperacaoParaExcecao.
                return ObterResultadoOperacaoParaExcecao<PAFNFCeListarIdentificacaoDoUsuarioOutput>.Obter(e);
            }
        }
    }

    public record PAFNFCeListarIdentificacaoDoUsuarioOutput
    {
        public List<IdentificacaoDoUsuarioOutput> Usuario { get; set; }
    }

    public record IdentificacaoDoUsuarioOutput
    {
        public string Cnpj { get; set; }
        public string InscricaoEstadual { get; set; }
        public string InscricaoMunicipal { get; set; }
        public string RazaoSocial { get; set; }
    }
}
