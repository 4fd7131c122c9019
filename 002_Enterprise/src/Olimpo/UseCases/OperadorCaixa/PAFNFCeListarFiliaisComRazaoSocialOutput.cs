/*
 * Wraps the branch rows built by PAFNFCeListarFiliaisComRazaoSocial in a list.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.OperadorCaixa
{
    public record PAFNFCeListarFiliaisComRazaoSocialOutput
    {
        public List<FilialComRazaoSocialOutput> Filiais { get; set; }
    }
}
