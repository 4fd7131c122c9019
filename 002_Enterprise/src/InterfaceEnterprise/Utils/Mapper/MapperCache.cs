/*
 * Builds and caches a compiled delegate, once for each source and destination type pair, that
 * creates a destination object and copies the properties whose names match.
 * MapperCache<TOrigem,TDestino> lazily compiles an expression tree once per generic instantiation,
 * in two variants: one maps all instance properties of the destination, the other only the public
 * ones. ObjectMapperExtensions.MapearPara is the non-generic entry point. It keys a dictionary by
 * the runtime source type, the destination type and the flag. On first use it finds the matching
 * MapperCache field by reflection, so later calls skip both reflection and compilation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Enterprise.Utils.Mapper
{
    public static class MapperCache<TOrigem, TDestino>
        where TOrigem : class
        where TDestino : class, new()
    {
        /// <summary>
        /// Lazy defers the compile cost to first use. In its default thread-safe mode it runs the
        /// factory once, even when the first calls arrive concurrently.
        /// </summary>
        private static readonly Lazy<Func<TOrigem, TDestino>> _mapear = new(() => _CriarMapeador(apenasPublicas: false));
        private static readonly Lazy<Func<TOrigem, TDestino>> _mapearPublico = new(() => _CriarMapeador(apenasPublicas: true));

        public static Func<TOrigem, TDestino> Mapear => _mapear.Value;
        public static Func<TOrigem, TDestino> MapearPublico => _mapearPublico.Value;

        private static Func<TOrigem, TDestino> _CriarMapeador(bool apenasPublicas)
        {
            // The flag filters only destination properties; source properties are always looked up
            // including non-public ones.
            var bindingFlags = BindingFlags.Instance | BindingFlags.Public;
            if (!apenasPublicas)
                bindingFlags |= BindingFlags.NonPublic;

            var tipoOrigem = typeof(TOrigem);
            var tipoDestino = typeof(TDestino);

            var parametro = Expression.Parameter(tipoOrigem, "origem");
            var bindings = new List<MemberBinding>();

            foreach (var propDestino in tipoDestino.GetProperties(bindingFlags))
            {
                // Properties without any setter are skipped. A property with a private setter
                // still counts as writable.
                if (!propDestino.CanWrite)
                    continue;

                var propOrigem = tipoOrigem.GetProperty(propDestino.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (propOrigem == null)
                    continue;

                var tipoOrigemProp = propOrigem.PropertyType;
                var tipoDestinoProp = propDestino.PropertyType;

                Expression acesso = Expression.Property(parametro, propOrigem);

                // The type rules apply in this order. Identical types copy directly. A destination
                // assignable from the source, such as a base class, an interface or object, gets a
                // cast. Nullable<T> to T reads Value when HasValue is true and uses default
                // otherwise. T to Nullable<T> wraps the value by conversion. Any other pairing,
                // such as int to long or string to int, is skipped without error.
                if (tipoOrigemProp != tipoDestinoProp)
                {
                    // Se o tipo de destino é compatível por herança, apenas converte
                    if (tipoDestinoProp.IsAssignableFrom(tipoOrigemProp))
                    {
                        acesso = Expression.Convert(acesso, tipoDestinoProp);
                    }
                    else
                    {
                        // Possível conversão segura para/dentro de nullable
                        var tipoOrigemUnderlying = Nullable.GetUnderlyingType(tipoOrigemProp);
                        var tipoDestinoUnderlying = Nullable.GetUnderlyingType(tipoDestinoProp);

                        if (tipoOrigemUnderlying != null && tipoDestinoUnderlying == null)
                        {
                            // origem é nullable, destino não é: converte com verificação de HasValue
                            if (tipoOrigemUnderlying == tipoDestinoProp)
                            {
                                // Example: a source int? holding null maps to 0 in an int
                                // destination, and one holding 5 maps to 5.
                                acesso = Expression.Condition(
                                    Expression.Property(acesso, "HasValue"),
                                    Expression.Property(Expression.Property(parametro, propOrigem), "Value"),
                                    Expression.Default(tipoDestinoProp)
                                );
                            }
                            else
                            {
                                continue; // ignora propriedades incompatíveis
                            }
                        }
                        else if (tipoOrigemUnderlying == null && tipoDestinoUnderlying != null)
                        {
                            // destino é nullable, origem não é — garante compatibilidade
                            if (tipoOrigemProp == tipoDestinoUnderlying)
                            {
                                acesso = Expression.Convert(acesso, tipoDestinoProp);
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue; // ignora tudo incompatível não resolvido anteriormente
                        }
                    }
                }

                bindings.Add(Expression.Bind(propDestino, acesso));
            }

            // Destination properties that get no binding keep whatever the parameterless
            // constructor sets.
            var init = Expression.MemberInit(Expression.New(tipoDestino), bindings);
            var lambda = Expression.Lambda<Func<TOrigem, TDestino>>(init, parametro);
            return lambda.Compile();
        }


        /// <summary>
        /// These object-typed wrappers are internal static fields, so _ObterDoMapperCache can fetch
        /// them by name through reflection. The cast throws InvalidCastException if the object is
        /// not a TOrigem.
        /// </summary>
        internal static readonly Func<object, object> MapearObj = o
            => _mapear.Value((TOrigem)o);

        internal static readonly Func<object, object> MapearPublicoObj = o
            => _mapearPublico.Value((TOrigem)o);
    }

    public static class ObjectMapperExtensions
    {
        private static readonly ConcurrentDictionary<(Type, Type, bool), Func<object, object>> _cache = new();

        public static TDestino MapearPara<TDestino>(this object origem, bool apenasPublicas = false)
            where TDestino : class, new()
        {
            // Null is rejected because the runtime type of origem is part of the cache key.
            if (origem == null) throw new ArgumentNullException(nameof(origem));

            // The key uses origem.GetType(), so an instance of a derived type gets its own mapper,
            // built from its own properties rather than those of the declared type.
            var fn = _cache.GetOrAdd((origem.GetType(), typeof(TDestino), apenasPublicas), chave =>
            {
                // pega o Mapear independentemente dos generics
                return _ObterDoMapperCache(chave.Item1, chave.Item2, chave.Item3);
            });

            return (TDestino)fn(origem);
        }

        // Wrapper que não depende dos generics
        private static Func<object, object> _ObterDoMapperCache(Type tipoOrigem, Type tipoDestino, bool apenasPublicas)
        {
            // A value-type origem fails here, because MapperCache requires TOrigem to be a class.
            var mapperType = typeof(MapperCache<,>).MakeGenericType(tipoOrigem, tipoDestino);
            // The nameof on MapperCache<object,object> only supplies the field name; the field is
            // read from the closed type built above. The fields are static, so GetValue takes
            // null.
            var campo = mapperType.GetField(apenasPublicas ? nameof(MapperCache<object, object>.MapearPublicoObj) : nameof(MapperCache<object, object>.MapearObj), BindingFlags.Static | BindingFlags.NonPublic);
            return (Func<object, object>)campo.GetValue(null);
        }
    }

}
