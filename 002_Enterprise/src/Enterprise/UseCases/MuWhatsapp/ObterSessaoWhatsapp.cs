/*
 * Maps a type, compared case-insensitively, and a code to a session name. For example, ("",
 * "sessaopadrao") gives "SessaoPadrao", ("12345", "Vendedor") gives "Vendedor_12345" and ("01",
 * "FILIAL") gives "Filial_01".
 */
using System;

namespace Enterprise.UseCases.MuWhatsapp
{
    public class ObterSessaoWhatsapp
    {
        // Mesmo caso de uso, na forma Executar(...) que os chamadores usam.
        public String Executar(string codigo, string tipo) => _(codigo, tipo);

        public String _(string codigo, string tipo)
            {
                // Gerar sessão baseado no tipo
                if(string.IsNullOrEmpty(codigo) && tipo?.ToUpper() == "SESSAOPADRAO")
                {
                    return "SessaoPadrao";
                }
                if(!string.IsNullOrEmpty(codigo) && tipo?.ToUpper() == "VENDEDOR")
                {
                    return "Vendedor_" + codigo;
                }
                if (!string.IsNullOrEmpty(codigo) && tipo?.ToUpper() == "FILIAL")
                {
                    return "Filial_" + codigo;
                }
                // Every other combination gets the "ERRO" prefix, including the default type with
                // a code: ("7", "SESSAOPADRAO") gives "ERRO7".
                return "ERRO" + codigo;
            }
    }
}
