using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Enterprise.Fox.COM.EnterpriseCOM
{
    /// <summary>
    /// Entrada JSON da chamada <see cref="Consumir._"/> feita pelo programa FoxPro via COM:
    /// <code>{ "metodo": "ListarTiposDocumentos", "parametros": { "oidUsuario": 1 } }</code>
    /// Os nomes são comparados sem diferenciar maiúsculas de minúsculas. Sem o objeto "parametros", os parâmetros
    /// são lidos da raiz do JSON.
    /// </summary>
    public class InputConsumirCOM
    {
        private const string _CHAVE_METODO = "metodo";
        private const string _CHAVE_PARAMETROS = "parametros";

        private readonly JObject _json;

        public InputConsumirCOM(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new ArgumentException("Input vazio.");
            }

            _json = JObject.Parse(json);
        }

        /// <summary>
        /// Nome do método a executar, ou nulo se não informado.
        /// </summary>
        public string ExtrairNomeMetodo()
        {
            var metodo = _ObterPropriedade(_json, _CHAVE_METODO);

            return metodo == null || metodo.Type == JTokenType.Null ? null : metodo.ToString().Trim();
        }

        /// <summary>
        /// Valor de um parâmetro, convertido para o tipo que o recebe (int, double, string, int?...).
        /// Devolve nulo quando o parâmetro não foi informado.
        /// </summary>
        public dynamic ObterParametro(string nome)
        {
            var parametros = _ObterPropriedade(_json, _CHAVE_PARAMETROS) as JObject ?? _json;

            var valor = _ObterPropriedade(parametros, nome);

            if (valor == null || valor.Type == JTokenType.Null || valor.Type == JTokenType.Undefined)
            {
                return null;
            }

            return valor;
        }

        private static JToken _ObterPropriedade(JObject objeto, string nome)
        {
            return objeto.Properties()
                .FirstOrDefault(p => string.Equals(p.Name, nome, StringComparison.OrdinalIgnoreCase))
                ?.Value;
        }
    }
}
