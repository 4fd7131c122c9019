using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Enterprise.Datasets.Lib
{
    public static class Utils
    {
        /// <summary>
        /// Searches instance methods only, public or not. Overloads sharing the name make GetMethod
        /// throw AmbiguousMatchException.
        /// </summary>
        public static object CallMethodByName(object obj, string methodName, params object[] parameters)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentNullException(nameof(methodName));
            }

            Type type = obj.GetType();

            // Busca o método pelo nome (pública ou privada)
            MethodInfo method = type.GetMethod(methodName,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if (method == null)
            {
                throw new ArgumentException($"Method '{methodName}' not found on type '{type.FullName}'.");
            }

            try
            {
                // Invoca o método
                return method.Invoke(obj, parameters ?? Array.Empty<object>());
            }
            catch (TargetInvocationException ex)
            {
                // Restaura a stack trace original da exceção interna
                if (ex.InnerException != null)
                {
                    // Callers see the method's own exception type instead of
                    // TargetInvocationException.
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    return null; // nunca será atingido
                }

                throw;
            }
        }
        
        /// <summary>
        /// Covers public properties only. Passing true also counts attributes inherited from base
        /// declarations.
        /// </summary>
        public static List<PropertyInfo> GetPropertiesWithAttribute<TAttribute>(object obj) where TAttribute : Attribute
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            var type = obj.GetType();
            var props = type.GetProperties();

            // Filtra as propriedades que possuem o atributo
            return props.Where(p => p.GetCustomAttributes(typeof(TAttribute), true).Any()).ToList();
        }
        
        public static List<PropertyInfo> GetPropertiesWithAttributeAndValue<TAttribute>(object obj) where TAttribute : Attribute
        {
            return GetPropertiesWithAttributeAndValue<TAttribute>(obj, _ => true);
        }
        
        /// <summary>
        /// The predicate receives the single attribute instance found on each public property.
        /// </summary>
        public static List<PropertyInfo> GetPropertiesWithAttributeAndValue<TAttribute>(object obj, Func<TAttribute, bool> predicate) where TAttribute : Attribute
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            var type = obj.GetType();
            var props = type.GetProperties();

            // Filtra as propriedades que possuem o atributo
            var propertiesWithAttribute = props.Where(prop =>
            {
                var attribute = (TAttribute)Attribute.GetCustomAttribute(prop, typeof(TAttribute));
                return attribute != null && predicate(attribute); // Aplica o predicado ao atributo
            }).ToList();
            
            return propertiesWithAttribute;
        }

        /// <summary>
        /// Value is the attribute's Nome, possibly null. The SubDatasetAttribute constraint keeps
        /// the cast valid.
        /// </summary>
        public static Dictionary<PropertyInfo, string> GetPropertiesWithAttributeNames<TAttribute>(object obj) where TAttribute : SubDatasetAttribute
        {
            var propertyNames = new Dictionary<PropertyInfo, string>();
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            var type = obj.GetType();
            var props = type.GetProperties();

            // Filtra as propriedades que possuem o atributo
            foreach (var prop in props)
            {
                var attribute = (SubDatasetAttribute)Attribute.GetCustomAttribute(prop, typeof(TAttribute));
                if (attribute != null)
                {
                    propertyNames.Add(prop, attribute.Nome);
                }
            }

            return propertyNames;
        }
        
        /// <summary>
        /// Looks up a public property by exact name.
        /// </summary>
        public static object GetPropertyValue(object srcObj, string propertyName)
        {
            if (srcObj == null)
            {
                throw new ArgumentNullException(nameof(srcObj));
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            var srcType = srcObj.GetType();

            // Busca a propriedade no tipo do objeto
            var prop = srcType.GetProperty(propertyName);
            
            if (prop == null)
            {
                throw new ArgumentException($"Property '{propertyName}' not found on type '{srcType.FullName}'.");
            }

            return prop.GetValue(srcObj);
        }

        /// <summary>
        /// Same lookup rules as GetPropertyValue. SetValue throws if the property has no setter or
        /// the value type does not fit.
        /// </summary>
        public static void SetPropertyValue(object obj, string propertyName, object value)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            var type = obj.GetType();

            // Busca a propriedade no tipo do objeto
            var prop = type.GetProperty(propertyName);
            
            if (prop == null)
            {
                throw new ArgumentException($"Property '{propertyName}' not found on type '{type.FullName}'.");
            }

            // Define o valor para a propriedade encontrada
            prop.SetValue(obj, value);
        }
        
        /// <summary>
        /// The index passed to func is the zero-based position of the item. An empty source returns
        /// seed unchanged.
        /// </summary>
        public static TAccumulate AggregateWithIndex<TSource, TAccumulate>(
            this IEnumerable<TSource> source,
            TAccumulate seed,
            Func<TAccumulate, TSource, int, TAccumulate> func)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (func == null) throw new ArgumentNullException(nameof(func));

            TAccumulate result = seed;
            int index = 0;

            foreach (var item in source)
            {
                result = func(result, item, index);
                index++;
            }

            return result;
        }

        /// <summary>
        /// Encontra a classe e namespace de um relatório com base em um código passado por argumento
        /// </summary>
        public static (string nomeClasse, string nameSpace) ObterClasseENamespacePorCodigoRelatorio(string codigo, Assembly assembly = null)
        {
            // Se o assembly for nulo, usa o assembly em execução
            assembly ??= Assembly.GetExecutingAssembly();
            
            // Takes the first type whose own RelatorioAttribute matches. Inheritance is ignored,
            // so a subclass needs its own attribute.
            var possibleClass = assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttributes(false).OfType<RelatorioAttribute>().Any(attr => attr.Codigo == codigo));

            // A code with no matching class returns (null, null) rather than throwing.
            if (possibleClass == null)
                return (null, null);

            return (possibleClass.Name, possibleClass.Namespace);

        }
        
        /// <summary>
        /// Cria uma instância de uma classe pelo nome
        /// </summary>
        /// <param name="nomeClasse">O nome da classe.</param>
        /// <param name="args">Os argumentos para o construtor da classe.</param>
        /// <returns>A instância do objeto criado.</returns>
        public static object CriarObjetoPorNome(string nomeClasse, string nomeNamespace = null, params object[] args)
        {
            // Procura, entre os assemblies carregados, o que contém o tipo
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetType(nomeNamespace + "." + nomeClasse) != null);
            if (assembly == null)
                return null;
            
            // Encontra o tipo da classe pelo nome
            var tipo = assembly.GetType(nomeNamespace + "." + nomeClasse);

            if (tipo == null)
                return null;

            // Datasets cujo construtor pede mais argumentos que os informados (ex.: o tipo do relatório):
            // os que faltam vão com o valor padrão do parâmetro
            if (args != null && !tipo.GetConstructors().Any(c => c.GetParameters().Length == args.Length))
            {
                // Reached only when no constructor takes exactly args.Length parameters. It picks
                // the smallest constructor that takes more.
                var construtor = tipo.GetConstructors()
                    .Where(c => c.GetParameters().Length > args.Length)
                    .OrderBy(c => c.GetParameters().Length)
                    .FirstOrDefault();

                if (construtor != null)
                {
                    // Missing parameters get their declared default, then default(T) for value
                    // types, then null. Example: two args and a constructor (a, b, tipo = X) gives
                    // (a, b, X).
                    var argumentos = construtor.GetParameters()
                        .Select((p, i) => i < args.Length ? args[i]
                            : p.HasDefaultValue ? p.DefaultValue
                            : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)
                        .ToArray();
                    return construtor.Invoke(argumentos);
                }
            }

            // Cria uma instância do objeto usando Activator
            return Activator.CreateInstance(tipo, args);
        }
        
        /// <summary>
        /// Unlike CallMethodByName, this finds public methods only. Exceptions arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        public static object ExecutarMetodo(object obj, string nomeMetodo, params object[] parametros)
        {
            if (obj == null || string.IsNullOrEmpty(nomeMetodo))
            {
                throw new ArgumentException("Objeto e nome do método são obrigatórios.");
            }

            // Obtém o tipo do objeto
            Type tipo = obj.GetType();

            // Busca o método pelo nome
            MethodInfo metodo = tipo.GetMethod(nomeMetodo, BindingFlags.Public | BindingFlags.Instance);

            if (metodo == null)
            {
                throw new MissingMethodException($"Método '{nomeMetodo}' não encontrado na classe '{tipo.Name}'.");
            }

            return metodo.Invoke(obj, parametros);
        }
    }
}
