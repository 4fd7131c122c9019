using System.Data;
using System.Globalization;
using System.Text;
using GalraRo.Core;

namespace Enterprise.Datasets.Danfe;

/// <summary>
/// Formatadores compartilhados pelas camadas de impressão do DANFE.
/// 
/// Cada formatador já sai pronto no padrão final do DANFE (com separadores, símbolos, etc.).
/// A camada PDF só precisa repassar o valor para o componente visual — não deve reformatar.
/// 
/// Regras-base:
/// - Decimais sempre em pt-BR (vírgula como separador decimal)
/// - Datas sempre no formato dd/mm/yyyy (ou com hora dd/mm/yyyy hh:mm)
/// - Quantidades e valores unitários: no máximo 4 casas decimais
/// - Chave de acesso, CNPJ/CPF, CEP: com pontuação aplicada
/// </summary>
public static class FormatadoresDanfe
{
    public static readonly CultureInfo PtBr = new CultureInfo("pt-BR");
    
    public const int NumeroMaximoCasasDecimaisQuantidade = 4;

    public static string FormatarChaveAcesso(object? item)
    {
        if (item is string texto)
        {
            // Needs at least 40 characters, or Substring throws ArgumentOutOfRangeException. Ten
            // groups of four are taken, and everything from position 40 on forms the last group,
            // so a 44-character key gives eleven dotted groups of four. Non-string input,
            // including null, gives empty.
            return $"{texto.Substring(0, 4)}.{texto.Substring(4, 4)}.{texto.Substring(8, 4)}.{texto.Substring(12, 4)}.{texto.Substring(16, 4)}.{texto.Substring(20, 4)}.{texto.Substring(24, 4)}.{texto.Substring(28, 4)}.{texto.Substring(32, 4)}.{texto[36..40]}.{texto[40..]}";
        }

        return string.Empty;
    }

    private const string MascaraTelefoneComNoveDigitos = "9999(99)99999-9999";
    private const string MascaraTelefoneComOitoDigitos = "9999(99)9999-9999";

    private static readonly HashSet<char> CaracteresExtrasDoCp1252 = new HashSet<char>("€‚ƒ„…†‡ˆ‰Š‹ŒŽ‘’“”•–—˜™š›œžŸ");

    /// <summary>
    /// Formata o protocolo conforme o indicador de contingência da emissão:
    /// 0 ou 2 = número de protocolo de autorização, 1 = FSDA-AR (contingência),
    /// 3 = recibo DPEC. Acrescenta a data/hora do protocolo ou do recibo DPEC quando houver.
    /// </summary>
    public static string FormatarProtocolo(Dictionary<string, object?> item)
    {
        var protocolo = string.Empty;
        // All three keys must be present in the dictionary, or the indexer throws
        // KeyNotFoundException.
        var dhEmissao = item["DhProtocolo"];
        var dhReciboDpec = item["DhReciboDpec"];

        // The cast unboxes, so the flag must be a boxed decimal or null, with null counting as 0.
        // A boxed int throws InvalidCastException. Any flag outside 0..3 leaves the number part
        // empty.
        var flagEmitContingencia = ((decimal?) item["FlagEmitContingencia"]).GetValueOrDefault();

        switch (flagEmitContingencia)
        {

            case 0m:
            case 2m:
                // The number is left-padded with zeros and cut to 15 characters. A longer number
                // keeps its first 15 characters, and a missing or non-numeric value prints as all
                // zeros. Example: 135240000123456 becomes 1.35.24-0000123456.
                protocolo = FormatarInteiro(item["NumeroProtocolo"]).PadLeft(15, '0')[..15];
                protocolo = $"{protocolo[..1]}.{protocolo[1..3]}.{protocolo[3..5]}-{protocolo[5..]}";
                break;

            case 1m:
                var numeroFsda = MontarProtocoloContingencia(item);
                if (numeroFsda.Length > 0)
                {
                    // Grouping needs at least 32 characters, and whatever lies past position 32
                    // forms the last group. An empty code (TpEmis other than 5) leaves the
                    // protocol empty.
                    protocolo = $"{numeroFsda[..4]}.{numeroFsda[4..8]}.{numeroFsda[8..12]}.{numeroFsda[12..16]}.{numeroFsda[16..20]}.{numeroFsda[20..24]}.{numeroFsda[24..28]}.{numeroFsda[28..32]}.{numeroFsda[32..]}";
                }
                break;

            case 3m:
                protocolo = FormatarString(item["ReciboDpec"]);
                break;
        }

        var dataEmissaoFormatada = FormatarDataHora(dhEmissao, "dd/MM/yyyy HH:mm");
        var dhReciboDpecFormatada = FormatarDataHora(dhReciboDpec, "dd/MM/yyyy HH:mm");
                
        // The protocol date wins. The DPEC receipt date is used only when the protocol date is
        // missing or not a DateTime.
        if (!string.IsNullOrEmpty(dataEmissaoFormatada) && !string.IsNullOrWhiteSpace(dataEmissaoFormatada))
        {
            protocolo = $"{protocolo} - {dataEmissaoFormatada}";
        }
        else if (!string.IsNullOrEmpty(dhReciboDpecFormatada) && !string.IsNullOrWhiteSpace(dhReciboDpecFormatada))
        {
            protocolo = $"{protocolo} - {dhReciboDpecFormatada}";
        }

        return protocolo;
    }

    /// <summary>
    /// Formata um campo string: Trim e default vazio.
    /// </summary>
    public static string FormatarString(object? valor)
    {
        return valor is string s ? s.Trim() : string.Empty;
    }

    /// <summary>
    /// Formata um campo inteiro — retorna string sem formatação (ex: nPedido).
    /// Aceita decimal e int.
    /// </summary>
    public static string FormatarInteiro(object? valor)
    {
        return valor switch
        {
            int i => i.ToString(),
            decimal d => d.ToString(),
            _ => string.Empty
        };
    }

    public static string FormatarCnpjCpf(object? valor)
    {
        return valor is string cpfCnpj ? cpfCnpj.FormatarCpfOuCnpj() : string.Empty;
    }
    
    /// <summary>
    /// Formata data/hora de acordo com o formato passado. Se o valor não for DateTime, retorna vazio.
    /// </summary>
    public static string FormatarDataHora(object? valor, string formato)
    {
        return valor switch
        {
            DateTime dt => dt.ToString(formato),
            _ => string.Empty
        };
    }

    /// <summary>
    /// Formata o endereço com logradouro, número e complemento no padrão exigido pelo DANFE.
    /// </summary>
    /// <param name="item">Dicionário com as propriedades: NroD, xLgrD, xCplD</param>
    /// <returns>Endereço formatado</returns>
    public static string FormatarEndereco(Dictionary<string, object?> item)
    {
        // All three keys must exist. Example: "Rua A", "10", "Sala 2" gives "Rua A, 10 - Sala 2".
        // Without a number it gives "Rua A - Sala 2".
        var logradouroFormatado = FormatarString(item["xLgrD"]);

        var numeroFormatado = FormatarString(item["NroD"]);

        var complementoFormatado = FormatarString(item["xCplD"]);

        var endereco = logradouroFormatado;

        if (!string.IsNullOrEmpty(numeroFormatado) && !string.IsNullOrWhiteSpace(numeroFormatado))
        {
            endereco = $"{endereco}, {numeroFormatado}";
        }

        if (!string.IsNullOrEmpty(complementoFormatado) && !string.IsNullOrWhiteSpace(complementoFormatado))
        {
            endereco = $"{endereco} - {complementoFormatado}";
        }

        return endereco;
    }

    public static string FormatarCep(object? valor)
    {
        if (valor is string cep)
        {
            // Short values get leading zeros, and longer ones keep only their first 8 characters.
            // Example: "1310100" becomes "01310100" and then "01.310-100".
            cep = cep.PadLeft(8, '0')[..8];

            return cep.Length == 8 ? $"{cep[..2]}.{cep[2..5]}-{cep[5..]}" : string.Empty;
        }

        return string.Empty;
    }

    /// <summary>
    /// Decimal formatado em moeda usada nos campos de totalizadores e tributos do DANFE.
    /// </summary>
    public static string FormatarDinheiro(object? valor)
    {
        // Uses the standard "C" format in pt-BR, so 1234.5 gives R$ 1.234,50. Only boxed decimals
        // format; int or double give empty.
        return valor is decimal valor2 ? valor2.ToString("C", PtBr) : string.Empty;
    }

    /// <summary>
    /// Decimal formatado com a quantidade de casas decimais passada, limitada a 4 casas.
    /// </summary>
    public static string FormatarQuantidade(object? valor, int quantidadeCasasDecimais)
    {
        // Zero and anything above 4 both fall back to 4 decimals. Example: 1234.5 with 2 gives
        // "1.234,50", and with 0 or 6 it gives "1.234,5000".
        return valor is decimal valor2 ? valor2.ToString($"N{(quantidadeCasasDecimais > NumeroMaximoCasasDecimaisQuantidade || quantidadeCasasDecimais == 0 ? NumeroMaximoCasasDecimaisQuantidade : quantidadeCasasDecimais)}", PtBr) : string.Empty;
    }

    /// <summary>
    /// Número do pedido formatado conforme a regra do DANFE: exibe apenas quando é maior que 7.
    /// </summary>
    public static string FormatarNumeroPedido(object? valor)
    {
        // Only a boxed int is accepted. Decimal or long values, and numbers up to 7, print
        // nothing.
        if (valor is int nPedido && nPedido > 7)
        {
            return nPedido.ToString();
        }

        return string.Empty;
    }

    /// <summary>
    /// Monta o código FSDA-AR (protocolo da contingência) a partir dos campos do item.
    /// Apenas válido em emissão de contingência — caso contrário devolve string vazia.
    /// </summary>
    public static string MontarProtocoloContingencia(Dictionary<string, object?> item)
    {
        // Anything but TpEmis 5, including null or a non-numeric value, gives an empty code, which
        // FormatarProtocolo treats as no protocol.
        if (DecimalOuNulo(item["TpEmis"]) != 5)
        {
            return string.Empty;
        }

        // Copies the fields under the key names passed to DanfeDataSetBase.MontarCodigoFsda. Every
        // source key must be present, or the indexer throws.
        var nota = new Dictionary<string, object?>
        {
            ["cMun"] = item["cMun"],
            ["TpEmis"] = item["TpEmis"],
            ["CnpjD"] = item["CnpjCpfDestinatario"],
            ["vNF"] = item["ValorNotaFiscal"],
            ["vBC"] = item["vBc"],
            ["vBCST"] = item["vBcSt"],
            ["dEmi"] = item["DataHoraEmissao"]
        };

        return DanfeDataSetBase.MontarCodigoFsda(nota, true);
    }

    /// <summary>
    /// Calcula o dígito verificador do FSDA-AR pela regra do DANFE (mod 11 com pesos 2..9).
    /// `corrigir` quando true devolve 0 para resto 0 ou 1.
    /// </summary>
    public static int CalcularDigitoVerificadorFsda(string dados, bool corrigir = true)
    {
        const int pesoMinimo = 2;
        const int pesoMaximo = 9;

        var peso = pesoMinimo;
        var totalCalculado = 0;

        // Weights run from the rightmost character leftward as 2, 3, ..., 9 and then restart at 2.
        // Digits only are expected; any other character adds its code distance from '0'.
        for (var indice = dados.Length - 1; indice >= 0; indice--)
        {
            totalCalculado += (dados[indice] - '0') * peso;
            peso++;
            
            if (peso == pesoMaximo + 1)
            {
                peso = pesoMinimo;
            }
        }

        // Example: "123" gives 3*2 + 2*3 + 1*4 = 16, remainder 5, digit 6. Without corrigir,
        // remainders 0 and 1 give 11 and 10.
        var restoDivisao = totalCalculado % 11;
        
        return corrigir ? (restoDivisao is 0 or 1 ? 0 : 11 - restoDivisao) : 11 - restoDivisao;
    }

    /// <summary>
    /// Aplica uma máscara simples para o DANFE (somente dígitos/alfanuméricos).
    /// </summary>
    public static string AplicarMascara(string valor, string mascara)
    {
        if (string.IsNullOrEmpty(valor))
        {
            return string.Empty;
        }

        var saida = new StringBuilder();

        var indiceValor = 0;

        // Output stops as soon as the value runs out, so literals after the last filled slot are
        // dropped. Characters beyond the mask's slots are discarded. Example: "12345678" with
        // "99.999-999" gives "12.345-678", and "1234" gives "12.34".
        foreach (var caractereMascara in mascara)
        {
            if (indiceValor >= valor.Length)
            {
                break;
            }

            // All slot letters behave the same: any character is copied, with no digit or letter
            // check.
            var ehSlotASerSubstituido = caractereMascara is '9' or 'X' or 'x' or 'A' or 'a';

            if (ehSlotASerSubstituido)
            {
                saida.Append(valor[indiceValor++]);
            }
            else
            {
                saida.Append(caractereMascara);
            }
        }

        return saida.ToString();
    }

    /// <summary>
    /// Formata CNPJ (quando tem mais de 11 dígitos) ou CPF conforme o DANFE.
    /// </summary>
    public static string FormatarCnpjOuCpfDanfe(string? valor)
    {
        // The value is trimmed, not stripped, so punctuation in it would occupy slots. More than
        // 11 characters selects the CNPJ mask.
        var soDigitos = (valor ?? string.Empty).Trim();

        return AplicarMascara(soDigitos, soDigitos.Length > 11 ? "99.999.999/9999-99" : "999.999.999-99");
    }

    /// <summary>
    /// Formata CNPJ (14 posições) ou CPF — usado para o local de entrega, aceitando posições alfanuméricas.
    /// </summary>
    public static string FormatarCnpjOuCpfLocalDeEntrega(string? valor)
    {
        var valorNormalizado = (valor ?? string.Empty).Trim();

        // Exactly 14 characters selects the CNPJ mask. Every other length gets the CPF mask and is
        // cut at 11 characters.
        return AplicarMascara(valorNormalizado, valorNormalizado.Length == 14 ? "AA.AAA.AAA/AAAA-AA" : "AAA.AAA.AAA-AA");
    }
    
    /// <summary>Formata o CEP no formato DANFE (XX.XXX-XXX).</summary>
    public static string FormatarCepDanfe(string? valor)
    {
        return AplicarMascara((valor ?? string.Empty).Trim(), "99.999-999");
    }

    /// <summary>Formata a chave de acesso no padrão quadras do DANFE.</summary>
    public static string FormatarChaveDanfe(string? chave)
    {
        // A 44-character key fills eleven groups of four, with a space instead of a dot after the
        // eighth group.
        return AplicarMascara((chave ?? string.Empty).Trim(), "9999.9999.9999.9999.9999.9999.9999.9999 9999.9999.9999");
    }

    /// <summary>Formata o protocolo de autorização (15 posições) no padrão DANFE ou string vazia se não informado.</summary>
    public static string FormatarProtocoloDeAutorizacao(object? numero)
    {
        var valor = DecimalOuNulo(numero);

        // Fractions are dropped and no zeros are padded, so a shorter number fills only the first
        // groups: 12345 gives "1.23.45".
        return valor is null ? string.Empty : AplicarMascara(decimal.Truncate(valor.Value).ToString(CultureInfo.InvariantCulture), "9.99.99-9999999999");
    }

    /// <summary>Aplica uma máscara de telefone do DANFE, preenchendo com espaços as posições não usadas; devolve asteriscos quando o número não cabe na máscara.</summary>
    public static string FormatarTelefone(object? numero, string mascara)
    {
        var valorDecimal = DecimalOuNulo(numero);

        if (valorDecimal is null)
        {
            return string.Empty;
        }

        var texto = decimal.Truncate(valorDecimal.Value).ToString(CultureInfo.InvariantCulture);

        // Digits are right-aligned. Leading unused slots become spaces, which Trim then removes.
        // Example: 1133334444 in the eight-digit mask (14 slots) gives "(11)3333-4444".
        var placeholders = mascara.Count(c => c == '9');

        if (texto.Length > placeholders)
        {
            // A number with more digits than slots is not cut. The whole field becomes asterisks,
            // as long as the mask itself.
            return new string('*', mascara.Length);
        }

        var espacos = placeholders - texto.Length;
        var sb = new StringBuilder();
        var idx = 0;

        foreach (var ch in mascara)
        {
            if (ch == '9')
            {
                if (espacos > 0)
                {
                    espacos--;
                    sb.Append(' ');
                }
                else
                {
                    sb.Append(texto[idx++]);
                }
            }
            else
            {
                sb.Append(ch);
            }
        }

        return sb.ToString().Trim();
    }

    /// <summary>Aplica a máscara de telefone do destinatário, suportando até 13 dígitos (DDI + DDD + oito ou nove dígitos).</summary>
    public static string FormatarTelefoneDoDestinatario(object? numero)
    {
        var valorDecimal = DecimalOuNulo(numero);

        if (valorDecimal is null)
        {
            return string.Empty;
        }

        // The length of the integer part picks the mask: 11 or 13 digits take the nine-digit mask,
        // and any other length takes the eight-digit one. Leading zeros from a text source are
        // lost here.
        var tamanho = decimal.Truncate(valorDecimal.Value).ToString(CultureInfo.InvariantCulture).Length;
        return FormatarTelefone(numero, tamanho == 11 || tamanho == 13 ? MascaraTelefoneComNoveDigitos : MascaraTelefoneComOitoDigitos);
    }

    /// <summary>Aplica a máscara de telefone do emitente, suportando até 13 dígitos (DDI + DDD + oito ou nove dígitos).</summary>
    public static string FormatarTelefoneDoEmitente(object? numero)
    {
        var valorDecimal = DecimalOuNulo(numero);

        if (valorDecimal is null)
        {
            return string.Empty;
        }

        // Same as the recipient rule, except that a 9-digit number also takes the nine-digit mask.
        var tamanho = decimal.Truncate(valorDecimal.Value).ToString(CultureInfo.InvariantCulture).Length;
        return FormatarTelefone(numero, tamanho is 9 or 11 or 13 ? MascaraTelefoneComNoveDigitos : MascaraTelefoneComOitoDigitos);
    }

    /// <summary>Converte um valor numérico do DataSet/banco em decimal (ou nulo quando a fonte não traz número).</summary>
    public static decimal? DecimalOuNulo(object? valor)
    {
        // Strings are read with invariant culture, so '.' is the decimal point. Casting a NaN or
        // infinite double or float throws OverflowException.
        return valor switch
        {
            null or DBNull => null,
            decimal d => d,
            int i => i,
            long l => l,
            short s => s,
            double dbl => (decimal) dbl,
            float f => (decimal) f,
            string texto when decimal.TryParse(texto, NumberStyles.Any, CultureInfo.InvariantCulture, out var porTexto) => porTexto,
            _ => null
        };
    }

    /// <summary>Formata um número para exibição no DANFE com a quantidade de casas decimais pedida e separador pt-BR.</summary>
    public static string FormatarNumero(object? valor, int casas = 2)
    {
        var decimalNullable = DecimalOuNulo(valor);
        // Example: 1234.5 with casas 2 gives "1.234,50".
        return decimalNullable is not null ? decimalNullable.Value.ToString("N" + casas, PtBr) : string.Empty;
    }

    /// <summary>Formata um inteiro de campo (nPedido, item etc.) descartando quaisquer casas decimais vindas do banco.</summary>
    public static string FormatarInteiroSimples(object? valor)
    {
        var decimalNullable = DecimalOuNulo(valor);
        // Truncation goes toward zero: 12.9 gives "12" and -3.7 gives "-3".
        return decimalNullable is not null ? decimal.Truncate(decimalNullable.Value).ToString(CultureInfo.InvariantCulture) : string.Empty;
    }

    /// <summary>Formata a data de emissão no padrão dd/MM/yyyy usado nos campos do DANFE.</summary>
    public static string FormatarData(object? valor)
    {
        if (valor is not DateTime data)
        {
            return string.Empty;
        }

        // Invariant culture keeps '/' literal whatever the thread culture's date separator is.
        return data.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    }

    /// <summary>Formata a hora de emissão no padrão HH:mm usado nos campos do DANFE.</summary>
    public static string FormatarHora(object? valor)
    {
        if (valor is not DateTime data)
        {
            return string.Empty;
        }

        return data.ToString("HH:mm", CultureInfo.InvariantCulture);
    }

    /// <summary>Converte o valor em texto aparado; nulo ou DBNull viram string vazia e
    /// valores não textuais são convertidos com cultura invariante.</summary>
    public static string Aparar(object? valor)
    {
        string candidato = valor switch
        {
            null or DBNull => string.Empty,
            _ => valor switch
            {
                string texto => texto.Trim(),
                _ => Convert.ToString(valor, CultureInfo.InvariantCulture)?.Trim() ?? string.Empty
            }
        };

        return candidato;
    }

    /// <summary>
    /// Sanitiza texto para uma fonte CP1252:
    /// - mantém quebras de linha (\n) e descarta \r;
    /// - troca caracteres de controle (abaixo de U+0020 e U+007F..U+009F) por espaço;
    /// - preserva a faixa Latin-1 (até U+00FF) e os caracteres extras do CP1252;
    /// - demais caracteres são decompostos (NFD) sem marcas combinantes; se sobrar um único
    ///   caractere Latin-1 ele é usado, senão vira '?'.
    /// </summary>
    public static string SanitizarParaCp1252(string texto)
    {
        if (string.IsNullOrEmpty(texto))
        {
            return texto ?? string.Empty;
        }

        var sb = new StringBuilder(texto.Length);

        foreach (var ch in texto)
        {
            // This check must run before the control-character check, since '\n' is below U+0020
            // and would otherwise become a space.
            if (ch == '\n')
            {
                sb.Append(ch);
                continue;
            }

            // Dropping '\r' turns CRLF into a single '\n'.
            if (ch == '\r')
            {
                continue;
            }

            if (ch < ' ')
            {
                sb.Append(' ');
                continue;
            }

            // This runs before the Latin-1 test so that U+007F..U+009F never pass through
            // unchanged.
            if (ch >= 127 && ch <= 159)
            {
                sb.Append(' ');
                continue;
            }

            // The extras set holds the characters such as '€' that CP1252 places in its 0x80..0x9F
            // range.
            if (ch <= 255 || CaracteresExtrasDoCp1252.Contains(ch))
            {
// <= 0xff \u2192 aceita (faixa Latin-1 Supplement inteira)
                sb.Append(ch);
                continue;
            }

            // A lone surrogate half makes Normalize throw ArgumentException, and the catch writes
            // '?'. So a character outside the BMP becomes "??".
            try
            {
                var nfd = ch.ToString().Normalize(NormalizationForm.FormD);
                var semMarks = new string(nfd.Where(x => CharUnicodeInfo.GetUnicodeCategory(x) != UnicodeCategory.NonSpacingMark).ToArray());

                // Example: 'ő' decomposes to 'o' plus a combining mark and is kept as 'o'. 'Ł' has
                // no decomposition and becomes '?'.
                if (semMarks.Length == 1 && semMarks[0] <= 255)
                {
                    sb.Append(semMarks[0]);
                }
                else
                {
                    sb.Append('?');
                }
            }
            catch
            {
                sb.Append('?');
            }
        }

        return sb.ToString();
    }
}
