using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace GalraRo.Core.Reflection
{
    /// <summary>
    /// Classe que fornece member's (funções ou atributos) de um determinado Assembly.
    /// </summary>
    public static class AssemblyHelper
    {
        /// <summary>
        /// Retorna o conteúdo do atributo informado que está no Assembly especificado.
        /// </summary>
        /// <example>
        /// AssemblyTitleAttribute titulo = GetAssemblyAttribute<AssemblyTitleAttribute>(assemblyName);
        /// </example>
        /// <typeparam name="T">Atributo com a informação desejada.</typeparam>
        /// <param name="assemblyName">Nome do Assembly.</param>
        /// <returns>Objeto com a informação do assembly.</returns>
        public static T GetAssemblyAttribute<T>(string assemblyName)
            where T : System.Attribute
        {
            // Returns null when the assembly carries no attribute of type T. Assembly.Load throws
            // when the name cannot be resolved, so a missing assembly surfaces as an exception
            // rather than as null.
            T result = default(T);
            Assembly assembly = Assembly.Load(assemblyName);
            if (assembly != null)
            {
                if (Attribute.IsDefined(assembly, typeof(T)))
                {
                    result = (T)Attribute.GetCustomAttribute(assembly, typeof(T));
                }
            }
            return result;
        }

        /// <summary>
        /// Retorna o assembly a partir do nome.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Assembly GetAssemblyByName(string name)
        {
            return Assembly.Load(name);
        }

        /// <summary>
        /// Retorna o nome assembly compány
        /// </summary>
        /// <returns>Nome da empresa.</returns>
        public static string GetAssemblyCompany(string assemblyName)
        {
            string result = null;
            AssemblyCompanyAttribute attrib = GetAssemblyAttribute<AssemblyCompanyAttribute>(assemblyName);
            if (attrib != null)
            {
                result = attrib.Company;
            }
            return result;
        }

        /// <summary>
        /// Retorna uma descrição do assembly.
        /// </summary>
        /// <returns>Descrição do assembly.</returns>
        public static string GetAssemblyDescription(string assemblyName)
        {
            string result = null;
            AssemblyDescriptionAttribute attrib = GetAssemblyAttribute<AssemblyDescriptionAttribute>(assemblyName);
            if (attrib != null)
            {
                result = attrib.Description;
            }

            return result;
        }

        /// <summary>
        /// Each property is null when its attribute is absent. Every field resolves the assembly by
        /// name in its own call.
        /// </summary>
        public static AssemblyInfo GetAssemblyInfo(string assemblyName)
        {
            AssemblyInfo info = new AssemblyInfo()
            {
                Company = GetAssemblyCompany(assemblyName),
                Description = GetAssemblyDescription(assemblyName),
                Title = GetAssemblyTitle(assemblyName),
                Version = GetAssemblyVersion(assemblyName)
            };

            return info;
        }

        /// <summary>
        /// Retorna o título do assembly.
        /// </summary>
        /// <returns>Título.</returns>
        public static string GetAssemblyTitle(string assemblyName)
        {
            string result = null;
            AssemblyTitleAttribute attrib = GetAssemblyAttribute<AssemblyTitleAttribute>(assemblyName);
            if (attrib != null)
            {
                result = attrib.Title;
            }
            return result;
        }

        /// <summary>
        /// Retorna a versão do assembly informado.
        /// </summary>
        /// <returns>String com a versão.</returns>
        public static string GetAssemblyVersion(string assemblyName)
        {
            return GetAssemblyVersion(Assembly.Load(assemblyName));
        }

        /// <summary>
        /// GetExecutingAssembly is the assembly that contains AssemblyHelper, not the caller's, so
        /// this reports this library's version.
        /// </summary>
        public static string GetAssemblyVersion()
        {
            return GetAssemblyVersion(Assembly.GetExecutingAssembly());
        }

        public static string GetAssemblyVersion(Type type)
        {
            return GetAssemblyVersion(type.Assembly);
        }

        /// <summary>
        /// Retorna a versão do assembly em relação ao assembly especificado.
        /// </summary>
        /// <param name="assembly">Nome do assembly para o qual a versão deve ser obtida.</param>
        /// <returns>String com a versão.</returns>
        static string GetAssemblyVersion(Assembly assembly)
        {
            // Reads the version from the assembly identity (AssemblyName), not from the file or
            // informational version attributes. A null assembly throws NullReferenceException.
            string result = null;

            AssemblyName name = assembly.GetName();
            result = name.Version.ToString();

            return result;
        }

        /// <summary>
        /// Obtém uma type a partir do Assembly a qual pertence.
        /// </summary>
        /// <param name="typeName">Nome da type, por exemplo, "TipoX, NomeDoAssemblyOnde_TipoX_Esta".</param>
        /// <returns>Type a qual corresponde a typeName, caso não seja encontrado valor retorna <c>null</c>.</returns>
        public static Type GetType(string typeName)
        {
            // A null or empty name returns null without touching the loader. Whitespace-only text
            // is not caught here.
            if (typeName == null || typeName == string.Empty)
                return null;

            string[] parts = typeName.Split(',');

            if (parts.Length != 2)
            {
                return Type.GetType(typeName);
            }

            // carrega o assembly pela nome do assembly
            Assembly assembly = Assembly.Load(parts[1].Trim());

            if (assembly == null)
                return null;

            // Returns null when the assembly has no such type. The type name must include its
            // namespace.
            return assembly.GetType(parts[0].Trim());
        }

        /// <summary>
        /// Retorna os types de um determinado Assembly que sejam derivados de uma interface em specie.
        /// </summary>
        /// <param name="assemblyName">Nome do Assembly.</param>
        /// <param name="type">Tipo derivado.</param>
        /// <returns>Lista de tipos.</returns>
        public static List<Type> GetTypes(string assemblyName, Type type)
        {
            List<Type> result = new List<Type>();
            Assembly assembly = Assembly.Load(assemblyName);
            if (assembly != null)
            {
                Type[] types = assembly.GetTypes();

                foreach (Type item in types)
                {
                    // Matches by the interface's simple name only, so an implemented interface
                    // with that name from any namespace counts. A class passed as type matches
                    // nothing, since GetInterface searches interfaces alone.
                    Type interfaceType = item.GetInterface(type.Name);
                    if (interfaceType != null)
                    {
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Retorna os types de todas as dlls do diretório do assembly atual
        /// </summary>
        /// <returns>Lista de tipos.</returns>
        public static List<Type> GetTypes()
        {
            // CodeBase is a file URI. Its directory part is turned back into a local path by
            // Uri.LocalPath.
            var dir = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase)).LocalPath;
            var dlls = Directory.GetFiles(dir, "*.dll");
            
            var types = new List<Type>();

            foreach (var dll in dlls)
            {
                // Each DLL is loaded from a temporary copy. A DLL that fails to load, or whose
                // GetTypes throws (for example ReflectionTypeLoadException), is skipped whole, so
                // none of its types are returned.
                try
                {
                    var asm = Load(dll);

                    foreach (var type in asm.GetTypes())
                    {
                        types.Add(type);
                    }
                }
                catch (Exception)
                {
                    continue;
                }                
            }          

            return types;
        }

        /// <summary>
        /// Retorna o assembly do arquivo informado
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static Assembly Load(string fileName)
        {
            // Path.GetTempFileName creates an empty .tmp file, and the .dll path derived from it
            // is a different file, so File.Copy, which does not overwrite, writes a new copy. The
            // assembly is loaded from that copy, so its Location is the temp path, not fileName.
            var temp = Path.ChangeExtension(Path.GetTempFileName(), "dll");

            File.Copy(fileName, temp);

            return Assembly.LoadFile(temp);
        }
    }

    /// <summary>
    /// Plain holder filled by GetAssemblyInfo. Any property may be null.
    /// </summary>
    public class AssemblyInfo
    {
        public string Company { get; set; }

        public string Description { get; set; }

        public string Title { get; set; }

        public string Version { get; set; }
    }

    /// <summary>
    /// Classe para mapear uma propriedade de um Target com uma Source;
    /// </summary>
    public class Member
    {
        /// <summary>
        /// Obtém e informa se a membro ligado ao objeto fonte.
        /// </summary>
        public MemberInfo Info { get; set; }

        /// <summary>
        /// Obtém ou define a fonte de dados.
        /// </summary>
        public object Source { get; set; }

        /// <summary>
        /// Obtém ou define o valor do objeto fonte ligado ao membro do objeto alvo.
        /// </summary>
        public object Value { get; set; }
    }
}
