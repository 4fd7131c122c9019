/*
 * Stores several values per field name to fill history placeholders. Each method trims and
 * upper-cases the field name first, so " valor " and "VALOR" reach the same entry. Adicionar
 * appends to a field's list, Obter joins the formatted values, Limpar empties a field but keeps
 * it, and Remover deletes the field.
 */
using System.Globalization;

namespace Enterprise.UseCases.Historico;

public class PropriedadeHistorico
{
    public PropriedadeHistorico()
    {
        this.Dados = new Dictionary<string, IList<object>>();
    }

    protected Dictionary<string, IList<object>>? Dados { get; set; }

    /// <summary>
    /// Dates become dd/MM/yyyy, decimals are formatted as Brazilian real currency, booleans become
    /// "Sim" or "Não", and anything else goes through Convert.ToString.
    /// </summary>
    protected string ConverterParaString(dynamic valor)
    {
        if (valor is DateTime)
        {
            return ((DateTime)valor).ToString("dd/MM/yyyy");
        }

        if (valor is decimal)
        {
            return ((decimal)valor).ToString("C", new CultureInfo("pt-BR"));
        }

        if (valor is bool)
        {
            return ((bool)valor) == false
                   ? "Não"
                   : "Sim";
        }

        return Convert.ToString(valor);
    }

    public string Obter(string campo)
    {
        // Upper-casing here is what lets a lower-case placeholder such as {valor} match a field
        // added as "Valor".
        campo = campo?.Trim()?.ToUpper();

        string retorno = string.Empty;
        if (string.IsNullOrWhiteSpace(campo))
        {
            return retorno;
        }

        if (this.Dados == null || this.Dados.ContainsKey(campo) == false)
        {
            return retorno;
        }

        foreach (object valor in this.Dados[campo])
        {
            dynamic valorASerAdicionado = this.ConverterParaString(valor);
            // The separator is added only once the text is non-blank, so values 1 and 2 give "1,
            // 2". A blank first value means the next one gets no leading comma.
            retorno += string.IsNullOrWhiteSpace(retorno) ? "" : ", ";
            retorno += valorASerAdicionado;
        }

        return retorno;
    }

    public bool Adicionar(string campo, object valor)
    {
        campo = campo?.Trim()?.ToUpper();

        // Null values are rejected with false, so lists never hold null.
        if (string.IsNullOrWhiteSpace(campo) || valor == null)
        {
            return false;
        }

        if (this.Dados == null)
        {
            this.Dados = new Dictionary<string, IList<object>>();
        }

        if (this.Dados.ContainsKey(campo) == false)
        {
            this.Dados.Add(campo, new List<object>());
        }

        this.Dados[campo].Add(valor);

        return true;
    }

    public bool Limpar(string campo)
    {
        campo = campo?.Trim()?.ToUpper();

        if (string.IsNullOrWhiteSpace(campo))
        {
            return false;
        }

        if (this.Dados == null || this.Dados.ContainsKey(campo) == false)
        {
            return false;
        }

        // The key stays with an empty list, and Obter then returns an empty string for it.
        this.Dados[campo].Clear();

        return true;
    }

    public bool Remover(string campo)
    {
        campo = campo?.Trim()?.ToUpper();

        if (string.IsNullOrWhiteSpace(campo))
        {
            return false;
        }

        if (this.Dados == null || this.Dados.ContainsKey(campo) == false)
        {
            return false;
        }

        this.Dados.Remove(campo);

        return true;
    }
}
