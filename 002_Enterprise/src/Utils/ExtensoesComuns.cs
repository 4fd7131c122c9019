using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Utils
{
	/// <summary>
	/// Extensões de uso geral (textos, coleções, datas e números).
	/// </summary>
	public static class ExtensoesComuns
	{
		/// <summary>
		/// Texto não nulo e não vazio.
		/// </summary>
		public static bool IsNotNullOrEmpty(this string valor) => !string.IsNullOrEmpty(valor);

		/// <summary>
		/// Coleção não nula e com ao menos um item.
		/// </summary>
		public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> itens) => itens != null && itens.Any();

		/// <summary>
		/// Texto não nulo, não vazio e não formado só por espaços.
		/// </summary>
		public static bool IsNotWhiteSpace(this string valor) => !string.IsNullOrWhiteSpace(valor);

		/// <summary>
		/// Data sem a parte da hora.
		/// </summary>
		public static DateTime Truncar(this DateTime data) => data.Date;

		/// <summary>
		/// Data sem a parte da hora (nulo continua nulo).
		/// </summary>
		public static DateTime? Truncar(this DateTime? data) => data?.Date;

		/// <summary>
		/// Arredonda com o número de casas decimais informado (meio para cima, como MathHelper.Arredondar).
		/// </summary>
		public static decimal Arredondar(this decimal valor, int casasDecimais = 2) => Math.Round(valor, casasDecimais, MidpointRounding.AwayFromZero);

		/// <summary>
		/// Indica se o valor está entre o mínimo e o máximo (inclusive).
		/// </summary>
		public static bool ValidarIntervalo(this int valor, int minimo, int maximo) => valor >= minimo && valor <= maximo;
	}
}
