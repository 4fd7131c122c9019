using System;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Text.Json;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;



namespace GalraRo.Core
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Expects UTF-8 JSON such as ToByteArray produces. A JSON "null" payload yields
        /// default(T), and malformed input throws JsonException.
        /// </summary>
        public static T FromByteArrayToObject<T>(this byte[] bytes)
        {
            T converted = JsonSerializer.Deserialize<T>(bytes);

            return converted;
        }

        /// <summary>
        /// Builds a readable name from the CLR name. For example, Dictionary&lt;string,
        /// List&lt;int&gt;&gt; gives "Dictionary&lt;String,List&lt;Int32&gt;&gt;": the "`2" arity
        /// suffix is cut and the arguments are rendered recursively. An open type such as
        /// List&lt;&gt; gives "List&lt;T&gt;".
        /// </summary>
        public static string GetName(this Type type)
        {
            if (!type.IsGenericType)
            {
                return type.Name;
            }
            var builder = new StringBuilder();
            builder.Append(type.Name.Substring(0, type.Name.LastIndexOf("`")));
            builder.Append(type.GetGenericArguments()
                .Aggregate("<",
                    (aggregate, t) => aggregate + (aggregate == "<" ? string.Empty : ",") + t.GetName()));
            builder.Append(">");
            return builder.ToString();
        }

        /// <summary>
        /// Strings implement IEnumerable but are treated as scalars here. Null yields false.
        /// </summary>
        public static bool IsCollection(this object instance)
        {
            return !(instance is string) && (instance is IEnumerable);
        }

        /// <summary>
        /// Seta os valores default de todas as propriedades públicas do objeto de acordo com o seu tipo, desde que os tipos
        /// das propriedades estejam no array de tipos informado
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="targetTypes"></param>
        public static void SetPropertiesDefaultValues(this object instance, params Type[] targetTypes)
        {
            // Only properties that are currently null are touched, so non-Nullable value types
            // never change. In practice strings get "" and Nullable<T> properties get their zero
            // value, so an int? becomes 0.
            if (instance == null)
                return;

            // With no types given, strings and the built-in numeric types are used. bool,
            // DateTime, Guid and enums are left null.
            if (targetTypes == null || targetTypes.Length == 0)
                targetTypes = new[]
                {
                    typeof(string),
                    typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int),
                    typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal)
                };

            // Obter todas as propriedades públicas do objeto
            PropertyInfo[] properties = instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (PropertyInfo prop in properties)
            {
                // Verificar se a propriedade é escrável (tem um setter)
                if (prop.CanRead && prop.CanWrite)
                {
                    // Obter o valor da propriedade
                    var value = prop.GetValue(instance);

                    // Se o valor for nulo, tentar definir o valor default
                    if (value == null)
                    {
                        Type propType = prop.PropertyType;
                        // Se o tipo for nullable, utilize o tipo subjacente
                        Type underlyingType = Nullable.GetUnderlyingType(propType) ?? propType;

                        // Verifique se o tipo subjacente está no array de tipos permitidos
                        if (targetTypes.Contains(underlyingType))
                        {
                            // Activator.CreateInstance on the underlying type gives its boxed zero
                            // value, which SetValue accepts for a Nullable<T> property.
                            if (underlyingType == typeof(string))
                                prop.SetValue(instance, "");
                            else if (underlyingType.IsValueType)
                                prop.SetValue(instance, Activator.CreateInstance(underlyingType));
                        }
                    }
                }
            }
        }

        private static bool IsNumericType(Type type)
        {
            return type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) ||
                   type == typeof(ushort) || type == typeof(int) || type == typeof(uint) ||
                   type == typeof(long) || type == typeof(ulong) || type == typeof(float) ||
                   type == typeof(double) || type == typeof(decimal);
        }
        
        /// <summary>
        /// Convert gives false, 0 or DateTime.MinValue for null and throws on text it cannot parse.
        /// These wrappers add no handling of their own.
        /// </summary>
        public static bool ToBoolean(this object value)
        {
            return Convert.ToBoolean(value);
        }

        public static byte ToByte(this object value)
        {
            return Convert.ToByte(value);
        }

        public static byte[] ToByteArray(this object instance)
        {
            if (instance == null)
                return null;

            return JsonSerializer.SerializeToUtf8Bytes(instance, instance.GetType());
        }

        public static DateTime ToDateTime(this object value)
        {
            return Convert.ToDateTime(value);
        }

        public static DateTime ToDateTime(this object value, IFormatProvider provider)
        {
            return Convert.ToDateTime(value, provider);
        }

        /// <summary>
        /// Retorna o valor 0 se o converter falhar.
        /// Nunca retorna nulo.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double ToDouble(this object value)
        {
            if (value == null)
                return 0;

            double result;
            // Parses value.ToString() with the current culture, so the decimal separator follows
            // the thread culture. Unparsable text gives 0 because TryParse sets the out value to 0
            // on failure.
            double.TryParse(value.ToString(), out result);

            return result;
        }

        /// <summary>
        /// Converte para decimal. Nulo vira 0.
        /// </summary>
        public static decimal ToDecimal(this object value)
        {
            if (value == null)
                return 0;

            return Convert.ToDecimal(value);
        }

        public static float ToFloat(this object value)
        {
            return Convert.ToSingle(value);
        }

        /// <summary>
        /// Convert.ChangeType throws InvalidCastException for a Nullable&lt;T&gt; target, and for
        /// null when T is a value type.
        /// </summary>
        public static T ToGeneric<T>(this object instance)
        {
            return (T)Convert.ChangeType(instance, typeof(T));
        }

        public static int ToInt32(this object value)
        {
            return Convert.ToInt32(value);
        }

        public static long ToLong(this object value)
        {
            return Convert.ToInt64(value);
        }

        public static Nullable<DateTime> ToNullableDateTime(this object value)
        {
            // Null and empty text give null. Other text goes through Convert and throws if it is
            // not a date.
            if (value != null && !string.IsNullOrEmpty(value.ToString()))
                return Convert.ToDateTime(value);

            return null;
        }

        public static Nullable<Decimal> ToNullableDecimal(this string value)
        {
            // Whitespace or badly formatted text throws from decimal.Parse, which uses the current
            // culture.
            if (value != null && !string.IsNullOrEmpty(value))
                return decimal.Parse(value);

            return null;
        }

        public static Nullable<int> ToNullableInt32(this object value)
        {
            if (value != null && !string.IsNullOrEmpty(value.ToString()))
                return Convert.ToInt32(value);

            return null;
        }

        public static short ToShort(this object value)
        {
            return Convert.ToInt16(value);
        }

        public static DateTime? TryParseDateTime(this object value)
        {
            if (value != null)
            {
                DateTime date;

                // Returns null instead of throwing when the text is not a date in the current
                // culture.
                if (DateTime.TryParse(value.ToString(), out date))
                    return date;
            }
            return null;
        }
        
        /// <summary>
        /// Per-thread stack of (source, target) pairs for copies in progress, used by
        /// CopyPropertiesTo to detect cycles. A [ThreadStatic] initializer would run on one thread
        /// only, so the list is created lazily on first use in each thread.
        /// </summary>
        [ThreadStatic]
        private static List<KeyValuePair<object, object>> _copiasEmAndamento;

        public static T CopyPropertiesTo<T>(this object source, T target, bool inclusiveNaoPublicas = false)
        {
            // The ArgumentNullException carries no parameter name.
            if (source == null || target == null)
                throw new ArgumentNullException();

            Type sourceType = source.GetType();
            Type targetType = target.GetType();

            // The same flags select the source properties and look up each target property by
            // name.
            BindingFlags flags = inclusiveNaoPublicas ? BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                : BindingFlags.Instance | BindingFlags.Public;

            var properties = sourceType.GetProperties(flags);

            var emAndamento = _copiasEmAndamento ?? (_copiasEmAndamento = new List<KeyValuePair<object, object>>());
            // Pushed before the loop and popped in finally, so the stack stays balanced when a
            // getter, a setter or a nested copy throws. Pops match pushes because the recursion is
            // nested.
            emAndamento.Add(new KeyValuePair<object, object>(source, target));
            try
            {

            foreach (var sourceProperty in properties)
            {
                if (sourceProperty.CanRead)
                {
                    var targetProperty = targetType.GetProperty(sourceProperty.Name, flags);

                    if (targetProperty != null && targetProperty.CanWrite)
                    {
                        var sourceValue = sourceProperty.GetValue(source, null);

                        // Nullable is unwrapped on both sides, so int copies into int? and int?
                        // into int.
                        Type tipoSourceProperty = Nullable.GetUnderlyingType(sourceProperty.PropertyType) ?? sourceProperty.PropertyType;
                        Type tipoTargetProperty = Nullable.GetUnderlyingType(targetProperty.PropertyType) ?? targetProperty.PropertyType;

                        if (tipoTargetProperty.IsAssignableFrom(tipoSourceProperty))
                        {
                            object valueCopy = sourceValue;

                            // A null source into a non-Nullable value type writes that type's
                            // default. For example, a null int? source into an int target writes
                            // 0. For a reference type, null is written.
                            if (sourceValue == null && Nullable.GetUnderlyingType(targetProperty.PropertyType) == null)
                            { // Caso o targetProperty não seja "nullable", não podemos copiar o valor null, nesse caso continuamos usando o valor default da target (TargetClone())
                                if (targetProperty.PropertyType.IsValueType)
                                {
                                    valueCopy = Activator.CreateInstance(targetProperty.PropertyType);
                                }
                            }
                            else if (sourceValue != null && tipoSourceProperty.IsClass && tipoSourceProperty != typeof(string) && !(sourceValue is System.Collections.IEnumerable))
                            {                                
                                /* Possui lógica para que propriedades complexas em source, quando forem simples em target
                                 * os dados sejam copiados no tipo em target e não o source fique com os dados
                                 */
                                //IMPLEMENTA Logica para o caso do source ser Complexo (registro detalhe), atribuir em uma propriedade simples do target
                                //Observação: Só se aplica caso a Propriedade simples do target seja do "mesmo tipo" que uma propriedade do source

                                var emCopia = emAndamento.FirstOrDefault(p => ReferenceEquals(p.Key, sourceValue));
                                // When sourceValue is already being copied further up this
                                // thread's stack, its target is reused instead of recursing
                                // forever. For example, a child whose Parent is the object being
                                // copied gets the target as its Parent. If the target property
                                // cannot hold that object, it is left unchanged.
                                if (emCopia.Key != null)
                                {
                                    if (targetProperty.PropertyType.IsInstanceOfType(emCopia.Value))
                                        targetProperty.SetValue(target, emCopia.Value, null);
                                    continue;
                                }

                                //tenta obter o valor da propriedade complexa do target
                                var targetClone = targetProperty.GetValue(target, null);

                                // An existing target instance is reused, so the nested copy merges
                                // into it rather than replacing it.
                                if (targetClone == null)//Caso não exista, cria uma nova instancia da do tipo da propriedade target
                                {
                                    try
                                    {
                                        // Built from the target property's declared type, which
                                        // needs a public parameterless constructor. If that fails
                                        // (interface, abstract class, no such constructor), the
                                        // source object itself is assigned, which the
                                        // assignability check above allows.
                                        targetClone = Activator.CreateInstance(targetProperty.PropertyType);
                                    }
                                    catch
                                    {
                                        targetProperty.SetValue(target, sourceValue, null);
                                        continue;
                                    }
                                }

                                // Copia as propriedades complexas do sourceValue para a instancia de targetClone
                                valueCopy = CopyPropertiesTo(sourceValue, targetClone);
                            }

                            // For a deep copy, valueCopy comes from the nested call, which copies
                            // public properties only, whatever inclusiveNaoPublicas is in this
                            // call.
                            targetProperty.SetValue(target, valueCopy, null);
                        }
                    }
                }
            }

            }
            finally
            {
                // Removes the pair this call pushed.
                emAndamento.RemoveAt(emAndamento.Count - 1);
            }

            return target;
        }

        /// <summary>
        /// Shallow copy of every field, private ones included, so referenced objects are shared
        /// with the source. MemberwiseClone is protected, hence the reflective call.
        /// </summary>
        public static T CloneMe<T>(this T source)
            where T : class
        {
            if (source == null)
                throw new ArgumentNullException("source");

            MethodInfo memberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

            return (T)memberwiseCloneMethod.Invoke(source, null);
        }

        /// <summary>
        /// Método para clonar um objeto usando apenas as propriedades públicas
        /// </summary>
        /// <typeparam name="T">Tipo do objeto</typeparam>
        /// <param name="source">Objeto de origem para copiar informações</param>
        /// <returns>Novo objeto do tipo T</returns>
        public static T ClonePublic<T>(this T source)
            where T : new()
        {
            if (source == null)
                throw new ArgumentNullException("source");

            // Properties come from typeof(T), not the runtime type, so an instance of a derived
            // class passed as T yields a plain T without the derived properties. Values are copied
            // by reference.
            Type speciality = typeof(T);

            T item = new T();

            PropertyInfo[] properties = speciality.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach (PropertyInfo prop in properties)
            {
                if (prop.CanRead && prop.CanWrite)
                {
                    object value = prop.GetValue(source, null);

                    prop.SetValue(item, value, null);
                }
            }

            return item;
        }

        /// <summary>
        /// The two objects may be of different types; only the property name must match. Values
        /// compare with Equals, so reference types without an Equals override compare by identity,
        /// and a boxed int 1 against a long 1 is false.
        /// </summary>
        public static bool CompareProperty(this object obj1, object obj2, string propertyName)
        {
            // Verifica se os objetos e o nome da propriedade são válidos
            if (obj1 == null || obj2 == null || string.IsNullOrWhiteSpace(propertyName))
                return false;

            // Obtém o tipo dos objetos
            Type type1 = obj1.GetType();
            Type type2 = obj2.GetType();

            // Obtém a propriedade específica dos objetos pelo nome
            PropertyInfo property1 = type1.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            PropertyInfo property2 = type2.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);

            // Verifica se as propriedades existem e são de leitura
            if (property1 == null || property2 == null || !property1.CanRead || !property2.CanRead)
                return false;

            // Obtém os valores das propriedades
            var value1 = property1.GetValue(obj1);
            var value2 = property2.GetValue(obj2);

            // Caso um dos valores seja null, considera a diferença
            if (value1 == null && value2 == null)
                return true;
            if (value1 == null || value2 == null)
                return false;

            // Compara os valores das propriedades
            return value1.Equals(value2);
        }

        /// <summary>
        /// Método para comparar todas as propriedades públicas de dois objetos do mesmo tipo.
        /// </summary>
        /// <typeparam name="T">Tipo dos objetos.</typeparam>
        /// <param name="obj">Objeto base.</param>
        /// <param name="other">Objeto para comparar.</param>
        /// <returns>Verdadeiro se todas as propriedades forem iguais; caso contrário, falso. Retorna verdadeiro se ambos forem nulos.</returns>
        public static bool PropertiesAreEqual<T>(this T obj, T other)
        {
            if (ReferenceEquals(obj, other))
                return true;

            if (obj == null || other == null)
                return false;

            if (obj.GetType() != other.GetType())
                return false;

            // Properties come from typeof(T). The runtime-type check above ensures both objects
            // share that type, but properties declared only on a derived runtime type are not
            // compared. Each value is compared shallowly with Equals.
            var type = typeof(T);
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var prop in properties)
            {
                var thisValue = prop.GetValue(obj);
                var otherValue = prop.GetValue(other);

                // Verifica se ambos os valores são nulos ou ambos não são nulos e são iguais
                if (thisValue == null && otherValue == null)
                    continue; // Ambos são nulos, consideramos iguais

                if (thisValue == null || otherValue == null || !thisValue.Equals(otherValue))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Obtém todos os nomes das propriedades públicas de um objeto usando reflection.
        /// </summary>
        /// <param name="obj">O objeto cujas propriedades serão inspecionadas.</param>
        /// <param name="incluirProtected">Este método inclui as propriedades protected na listagem.</param>
        /// <returns>Uma lista contendo os nomes das propriedades públicas.</returns>
        /// <exception cref="ArgumentNullException">Lançada quando o objeto fornecido é nulo.</exception>
        public static List<string> GetPropertyNames(this object obj, bool incluirProtected = false)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            var flags = BindingFlags.Instance | BindingFlags.Public;

            if(incluirProtected)
            {
                flags |= BindingFlags.NonPublic;
            }

            // NonPublic also fetches private properties, which the filter then drops. Only getters
            // that are public or protected (IsFamily) pass, so protected internal and private
            // protected are excluded. Properties without a getter never appear.
            return obj.GetType()
                        .GetProperties(flags)
                        .Where(p => p.GetMethod != null && (p.GetMethod.IsPublic || (incluirProtected && p.GetMethod.IsFamily)))
                        .Select(p => p.Name)
                        .Distinct()
                        .ToList();
        }

        /// <summary>
        /// Obtém os nomes de todas as propriedades públicas e não estáticas de um objeto 
        /// que correspondem a um dos tipos específicos fornecidos.
        /// </summary>
        /// <param name="obj">Objeto a ser examinado.</param>
        /// <param name="targetTypes">Tipos de propriedades a serem filtradas, ex: typeof(int), typeof(string), etc.</param>
        /// <returns>Lista de nomes de propriedades que correspondem aos tipos fornecidos.</returns>
        public static List<string> GetPropertyNames(this object obj, params Type[] targetTypes)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            if (targetTypes == null || targetTypes.Length == 0)
                throw new ArgumentException("Informe pelo menos um target type.");

            // Nullable is unwrapped before matching: typeof(int) matches both int and int?
            // properties, while typeof(int?) matches neither.
            return obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p =>
                {
                    Type propType = p.PropertyType;
                    // Se for nullable, pega o tipo subjacente
                    Type underlyingType = Nullable.GetUnderlyingType(propType);
                    if (underlyingType != null)
                    {
                        propType = underlyingType;
                    }

                    return targetTypes.Contains(propType);
                })
                .Select(p => p.Name)
                .ToList();
        }



        /// <summary>
        /// Obtém os nomes de todas as propriedades públicas e não estáticas de um objeto 
        /// que correspondem a um dos tipos específicos fornecidos.
        ///     Importante: Essa vers?o considera os tipos nullables, desta forma só filtra de pelos targetTypes EXATAMENTE
        /// </summary>
        /// <param name="obj">Objeto a ser examinado.</param>
        /// <param name="targetTypes">Tipos de propriedades a serem filtradas, ex: typeof(int), typeof(string), etc.</param>
        /// <returns>Lista de nomes de propriedades que correspondem aos tipos fornecidos.</returns>
        public static  List<string> GetPropertyNamesOfTypes(this object obj, params Type[] targetTypes)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            if (targetTypes == null || targetTypes.Length == 0)
                throw new ArgumentException("Informe pelo menos um target type.");

            // Exact type match: an int? property is listed only for typeof(int?), not for
            // typeof(int).
            return obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => targetTypes.Contains(p.PropertyType))
                .Select(p => p.Name)
                .ToList();
        }
    }
}
