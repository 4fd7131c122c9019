using System;
using System.Collections.Concurrent;

namespace Enterprise.Utils
{
	// Memoização de funções: a função é executada uma vez por combinação de argumentos e o resultado fica guardado.
	// Uso: new MemoizeOneArgument<(int, EnterpriseDBContext), Usuario>(input => ...).Memoize()
	//      new Memoize<int, EnterpriseDBContext, bool>((oid, dbContext) => ...).Memoize()
	// O DbContext costuma fazer parte da chave: como ele não sobrescreve Equals, cada instância tem seu próprio cache.

	/// <summary>
	/// Memoiza uma função sem argumentos: executa na primeira chamada e devolve sempre o mesmo resultado.
	/// </summary>
	public class MemoizeNoArguments<R>
	{
		private readonly Func<R> _funcao;
		private readonly object _trava = new object();
		private bool _calculado;
		private R _resultado;

		public MemoizeNoArguments(Func<R> funcao)
		{
			_funcao = funcao ?? throw new ArgumentNullException(nameof(funcao));
		}

		public Func<R> Memoize()
		{
			return () =>
			{
				if (_calculado)
					return _resultado;

				lock (_trava)
				{
					if (!_calculado)
					{
						_resultado = _funcao();
						_calculado = true;
					}

					return _resultado;
				}
			};
		}
	}

	/// <summary>
	/// Memoiza uma função de um argumento (que pode ser uma tupla).
	/// </summary>
	public class MemoizeOneArgument<T, R>
	{
		private readonly Func<T, R> _funcao;
		// ValueTuple<T> permite argumento nulo como chave
		private readonly ConcurrentDictionary<ValueTuple<T>, R> _cache = new ConcurrentDictionary<ValueTuple<T>, R>();

		public MemoizeOneArgument(Func<T, R> funcao)
		{
			_funcao = funcao ?? throw new ArgumentNullException(nameof(funcao));
		}

		/// <summary>
		/// A função memoizada (mesmo que Memoize()).
		/// </summary>
		public Func<T, R> _() => Memoize();

		public static implicit operator Func<T, R>(MemoizeOneArgument<T, R> memoize) => memoize.Memoize();

		public Func<T, R> Memoize()
		{
			return argumento =>
			{
				var chave = ValueTuple.Create(argumento);

				if (_cache.TryGetValue(chave, out var resultado))
					return resultado;

				resultado = _funcao(argumento);
				_cache.TryAdd(chave, resultado);
				return resultado;
			};
		}
	}

	/// <summary>
	/// Memoiza uma função de um argumento (mesmo comportamento de <see cref="MemoizeOneArgument{T, R}"/>).
	/// </summary>
	public class Memoize<T, R>
	{
		private readonly MemoizeOneArgument<T, R> _memoize;

		public Memoize(Func<T, R> funcao)
		{
			_memoize = new MemoizeOneArgument<T, R>(funcao);
		}

		// Um membro não pode ter o nome da classe: .Memoize() é a extensão em MemoizeExtensions
		public Func<T, R> ObterFuncaoMemoizada() => _memoize.Memoize();

		/// <summary>
		/// A função memoizada (mesmo que .Memoize()).
		/// </summary>
		public Func<T, R> _() => ObterFuncaoMemoizada();

		public static implicit operator Func<T, R>(Memoize<T, R> memoize) => memoize.ObterFuncaoMemoizada();
	}

	/// <summary>
	/// Memoiza uma função de 2 argumentos.
	/// </summary>
	public class Memoize<T1, T2, R>
	{
		private readonly Func<T1, T2, R> _funcao;
		private readonly ConcurrentDictionary<ValueTuple<T1, T2>, R> _cache = new ConcurrentDictionary<ValueTuple<T1, T2>, R>();

		public Memoize(Func<T1, T2, R> funcao)
		{
			_funcao = funcao ?? throw new ArgumentNullException(nameof(funcao));
		}

		/// <summary>
		/// A função memoizada (mesmo que .Memoize()).
		/// </summary>
		public Func<T1, T2, R> _() => ObterFuncaoMemoizada();

		public static implicit operator Func<T1, T2, R>(Memoize<T1, T2, R> memoize) => memoize.ObterFuncaoMemoizada();

		// Um membro não pode ter o nome da classe: .Memoize() é a extensão em MemoizeExtensions
		public Func<T1, T2, R> ObterFuncaoMemoizada()
		{
			return (a1, a2) =>
			{
				var chave = (a1, a2);

				if (_cache.TryGetValue(chave, out var resultado))
					return resultado;

				resultado = _funcao(a1, a2);
				_cache.TryAdd(chave, resultado);
				return resultado;
			};
		}
	}

	/// <summary>
	/// Memoiza uma função de 3 argumentos.
	/// </summary>
	public class Memoize<T1, T2, T3, R>
	{
		private readonly Func<T1, T2, T3, R> _funcao;
		private readonly ConcurrentDictionary<ValueTuple<T1, T2, T3>, R> _cache = new ConcurrentDictionary<ValueTuple<T1, T2, T3>, R>();

		public Memoize(Func<T1, T2, T3, R> funcao)
		{
			_funcao = funcao ?? throw new ArgumentNullException(nameof(funcao));
		}

		/// <summary>
		/// A função memoizada (mesmo que .Memoize()).
		/// </summary>
		public Func<T1, T2, T3, R> _() => ObterFuncaoMemoizada();

		public static implicit operator Func<T1, T2, T3, R>(Memoize<T1, T2, T3, R> memoize) => memoize.ObterFuncaoMemoizada();

		// Um membro não pode ter o nome da classe: .Memoize() é a extensão em MemoizeExtensions
		public Func<T1, T2, T3, R> ObterFuncaoMemoizada()
		{
			return (a1, a2, a3) =>
			{
				var chave = (a1, a2, a3);

				if (_cache.TryGetValue(chave, out var resultado))
					return resultado;

				resultado = _funcao(a1, a2, a3);
				_cache.TryAdd(chave, resultado);
				return resultado;
			};
		}
	}

	/// <summary>
	/// Memoiza uma função de 4 argumentos.
	/// </summary>
	public class Memoize<T1, T2, T3, T4, R>
	{
		private readonly Func<T1, T2, T3, T4, R> _funcao;
		private readonly ConcurrentDictionary<ValueTuple<T1, T2, T3, T4>, R> _cache = new ConcurrentDictionary<ValueTuple<T1, T2, T3, T4>, R>();

		public Memoize(Func<T1, T2, T3, T4, R> funcao)
		{
			_funcao = funcao ?? throw new ArgumentNullException(nameof(funcao));
		}

		/// <summary>
		/// A função memoizada (mesmo que .Memoize()).
		/// </summary>
		public Func<T1, T2, T3, T4, R> _() => ObterFuncaoMemoizada();

		public static implicit operator Func<T1, T2, T3, T4, R>(Memoize<T1, T2, T3, T4, R> memoize) => memoize.ObterFuncaoMemoizada();

		// Um membro não pode ter o nome da classe: .Memoize() é a extensão em MemoizeExtensions
		public Func<T1, T2, T3, T4, R> ObterFuncaoMemoizada()
		{
			return (a1, a2, a3, a4) =>
			{
				var chave = (a1, a2, a3, a4);

				if (_cache.TryGetValue(chave, out var resultado))
					return resultado;

				resultado = _funcao(a1, a2, a3, a4);
				_cache.TryAdd(chave, resultado);
				return resultado;
			};
		}
	}

	/// <summary>
	/// .Memoize() das classes Memoize&lt;...&gt; (extensão, pois um membro não pode ter o nome da própria classe).
	/// </summary>
	public static class MemoizeExtensions
	{
		public static Func<T, R> Memoize<T, R>(this Memoize<T, R> memoize) => memoize.ObterFuncaoMemoizada();

		public static Func<T1, T2, R> Memoize<T1, T2, R>(this Memoize<T1, T2, R> memoize) => memoize.ObterFuncaoMemoizada();

		public static Func<T1, T2, T3, R> Memoize<T1, T2, T3, R>(this Memoize<T1, T2, T3, R> memoize) => memoize.ObterFuncaoMemoizada();

		public static Func<T1, T2, T3, T4, R> Memoize<T1, T2, T3, T4, R>(this Memoize<T1, T2, T3, T4, R> memoize) => memoize.ObterFuncaoMemoizada();

		// Memoização direta de um delegate: new Func<...>(...).Memoize()
		public static Func<T, R> Memoize<T, R>(this Func<T, R> funcao) => new MemoizeOneArgument<T, R>(funcao).Memoize();

		public static Func<T1, T2, R> Memoize<T1, T2, R>(this Func<T1, T2, R> funcao) => new Memoize<T1, T2, R>(funcao).ObterFuncaoMemoizada();

		public static Func<T1, T2, T3, R> Memoize<T1, T2, T3, R>(this Func<T1, T2, T3, R> funcao) => new Memoize<T1, T2, T3, R>(funcao).ObterFuncaoMemoizada();

		public static Func<T1, T2, T3, T4, R> Memoize<T1, T2, T3, T4, R>(this Func<T1, T2, T3, T4, R> funcao) => new Memoize<T1, T2, T3, T4, R>(funcao).ObterFuncaoMemoizada();

		public static Func<R> Memoize<R>(this Func<R> funcao) => new MemoizeNoArguments<R>(funcao).Memoize();
	}
}
