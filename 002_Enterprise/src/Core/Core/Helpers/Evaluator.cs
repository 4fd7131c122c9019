/*
 * Turns a C# expression string into a runtime result by generating a class around it, compiling it
 * with Roslyn into a DLL cached on disk, loading that assembly and invoking its Eval method. The
 * constructor fixes the main expression and scope and seeds ClassName, and AddExpression registers
 * extra expressions that become further methods of the same class. Execute builds the source and
 * reuses a cached DLL when the saved source matches exactly. It then copies scope values onto the
 * new instance, binds each EvaluatorExpression to its compiled method and runs Eval, so an
 * EvaluatorExpression only yields a value after its Evaluator has executed.
 */
using GalraRo.Core.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace GalraRo.Core
{
    /// <summary>
    /// Namespaces and Expressions are per-instance lists read by Execute, and Execute also adds to
    /// Namespaces, so namespaces added there stay for later calls on the same instance.
    /// </summary>
    public class Evaluator
    {
        /// <summary>
        /// Gets the class name.
        /// </summary>
        /// <value>
        /// The class name.
        /// </value>
        public string ClassName { get; set; }

        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        /// <value>
        /// The expression.
        /// </value>
        public string Expression { get; set; }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public object Result { get; set; }

        /// <summary>
        /// Gets or sets the scope.
        /// </summary>
        /// <value>
        /// The scope.
        /// </value>
        public object Scope { get; set; }

        /// <summary>
        /// Gets or sets the expressions.
        /// </summary>
        /// <value>
        /// The expressions.
        /// </value>
        public IList<EvaluatorExpression> Expressions { get; set; } = new List<EvaluatorExpression>();

        /// <summary>
        /// Adds the expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        public EvaluatorExpression AddExpression(string expression)
        {
            // The returned object is usable only after Execute, which fills in its MethodName,
            // Method and Instance.
            var evalExpression = new EvaluatorExpression(expression);
            Expressions.Add(evalExpression);

            var data = Encoding.UTF8.GetBytes(expression);
            var base64 = Convert.ToBase64String(data);
            var className = base64.RemoveSpecialCharacters();

            // Appending the encoded expression makes the class name differ when extra expressions
            // differ; Execute cuts the combined name back to 100 characters.
            ClassName += className;

            return evalExpression;
        }

        /// <summary>
        /// Gets or sets the namespaces.
        /// </summary>
        /// <value>
        /// The namespaces.
        /// </value>
        public IList<string> Namespaces { get; set; } = new List<string>()
        {
            "System",
            "System.Collections",
            "System.Collections.Generic",
            "System.Linq",
            "GalraRo.Core"
        };

        /// <summary>
        /// Uppercase hexadecimal SHA-256 of the UTF-8 text without dashes, which is always 64
        /// characters.
        /// </summary>
        private static string Hash(string text)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Keeps names within 100 characters while keeping them distinct: a 150-character name
        /// becomes its first 36 characters plus the 64-character hash, 100 in total.
        /// </summary>
        private static string LimitName(string name)
        {
            if (name.Length <= 100)
                return name;
            var hash = Hash(name);
            return name.Substring(0, 100 - hash.Length) + hash;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Evaluator" /> class.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="scope">The scope.</param>
        public Evaluator(string expression, object scope)
        {
            Expression = expression;
            Scope = scope;

            // The class name is "Evaluator" followed by the Base64 of the expression after
            // RemoveSpecialCharacters, cut to 100 characters.
            var data = Encoding.UTF8.GetBytes(expression);
            var base64 = Convert.ToBase64String(data);
            ClassName = "Evaluator" + base64.RemoveSpecialCharacters();

            //Limit path file with 100
            if (ClassName.Length > 100)
                ClassName = ClassName.Substring(0, 100);
        }

        /// <summary>
        /// Executes the specified script.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Execute<T>()
        {
            // On failure Execute returns null or a message string, so this cast throws when T
            // cannot hold that value.
            var result = Execute();
            return (T)result;
        }

        /// <summary>
        /// Executes the specified script.
        /// </summary>
        /// <returns></returns>
        public object Execute()
        {
            try
            {
                // Needed again because AddExpression appends to ClassName after the constructor's
                // cut.
                ClassName = ClassName.Length > 100 ? ClassName.Substring(0, 100) : ClassName;

                var csharpBuilder = new StringBuilder();
                csharpBuilder.AppendLine("namespace GalraRo.Core { ");
                csharpBuilder.AppendLine($"public class {ClassName} {{ ");

                // Eval stores its value here as well as returning it.
                csharpBuilder.AppendLine($"public dynamic Result {{get; set;}} ");

                IList<string> properties = null;
                if (Scope != null)
                {
                    // A non-enumerable scope contributes one dynamic property per public property;
                    // an enumerable one, including a string, is exposed whole as a single Data
                    // property.
                    var scopeArray = Scope as IEnumerable;
                    if (scopeArray == null)
                    {
                        // Sorting by name keeps the generated source, and so its hash and cache
                        // file, identical for the same scope type.
                        var scopeProps = Scope.GetType().GetProperties().OrderBy(p => p.Name).ToList();
                        properties = new List<string>();
                        foreach (var prop in scopeProps)
                        {
                            var propName = prop.Name;
                            properties.Add(prop.Name);
                            var valueProp = MemberHelper.GetValue(Scope, propName);
                            // The runtime type of the value is preferred so its namespace gets a
                            // using directive; a null value falls back to the declared property
                            // type.
                            var type = valueProp != null
                                ? valueProp.GetType()
                                : prop.PropertyType;

                            if (!Namespaces.Contains(type.Namespace))
                                Namespaces.Add(type.Namespace);

                            csharpBuilder.AppendLine($"public dynamic {propName} {{get; set;}} ");
                        }
                    }
                    else
                    {
                        var type = scopeArray.GetType();
                        if (type.IsGenericType)
                        {
                            foreach (var arg in type.GetGenericArguments())
                            {
                                if (!Namespaces.Contains(arg.Namespace))
                                    Namespaces.Add(arg.Namespace);
                            }
                        }
                        // Data is typed with the name GetName gives the scope type rather than
                        // dynamic, and the generic argument namespaces added above let that name
                        // resolve.
                        csharpBuilder.AppendLine($"public {type.GetName()} Data {{get; set;}} ");
                        properties = new List<string>() { "Data" };
                    }
                }

                csharpBuilder.AppendLine("public dynamic Eval(){ ");
                // The expression text is pasted into the source as-is, so it must be a valid C# 6
                // expression over the generated members.
                csharpBuilder.AppendLine($"Result = {Expression}; ");
                csharpBuilder.AppendLine("return Result; } ");

                if (Expressions.Any())
                {
                    foreach (var evalExpression in Expressions)
                    {
                        var data = Encoding.UTF8.GetBytes(evalExpression.Expression);
                        var base64 = Convert.ToBase64String(data);
                        var methodName = base64.RemoveSpecialCharacters();

                        // Stored on the expression so the binding step after loading can look up
                        // the compiled method by name.
                        evalExpression.MethodName = "EvalExpression" + methodName;

                        csharpBuilder.AppendLine($"public object {evalExpression.MethodName}() {{ ");
                        csharpBuilder.AppendLine($"return {evalExpression.Expression}; }}");
                    }
                }

                // This string is not interpolated, so the two braces close both the class and the
                // namespace.
                csharpBuilder.AppendLine("}}");

                var usingBuilder = new StringBuilder();
                // Using directives are prepended here, after the scope loop, so namespaces found
                // while reading the scope are included.
                foreach (var ns in Namespaces)
                {
                    usingBuilder.AppendLine($"using {ns};");
                }

                var csharpCode = usingBuilder.ToString() + csharpBuilder.ToString();

                var dataCSharp = Encoding.UTF8.GetBytes(csharpCode);
                var base64CSharp = Convert.ToBase64String(dataCSharp);

                var folder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                folder = Path.Combine(folder, "CompiledEvaluators");
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                string contentFile = null;
                // The file name joins the class name with the hash of the full source, so any
                // change in expression, scope shape or namespaces yields a different file.
                var filePath = Path.Combine(folder, LimitName(ClassName + Hash(csharpCode)) + ".cs");
                byte[] contentFileBytes = null;
                if (File.Exists(filePath))
                {
                    contentFile = File.ReadAllText(filePath);
                    contentFileBytes = Encoding.UTF8.GetBytes(contentFile);
                }

                // Compiles when no saved source exists or it differs from the current one;
                // comparing the Base64 of the UTF-8 bytes amounts to comparing the strings.
                var dif = string.IsNullOrEmpty(contentFile) || Convert.ToBase64String(contentFileBytes) != base64CSharp;

                Assembly assembly = null;

                var className = string.Concat("GalraRo.Core.", ClassName);

                var dllPath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + ".dll");

                if (dif)
                {
                    // Overflow checks make integer overflow inside an expression throw, which the
                    // catch below turns into the failure message.
                    CSharpCompilationOptions compileOptions =
                        new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, false, optimizationLevel:OptimizationLevel.Debug)
                            .WithOverflowChecks(true)
                            .WithPlatform(Platform.AnyCpu).WithUsings(Namespaces);

                    // Every loaded assembly with a file is referenced, so expressions can use any
                    // type already loaded; dynamic assemblies are skipped because they have no
                    // file location.
                    var referenceList = AppDomain.CurrentDomain.GetAssemblies()
                        .Where(assembly1 => !assembly1.IsDynamic)
                        .Select(assembly1 => MetadataReference.CreateFromFile(string.Format(assembly1.Location, assembly1.GetName().Name)))
                        .Cast<MetadataReference>()
                        .ToList();

                    // The generated members are dynamic, which needs the runtime binder in
                    // Microsoft.CSharp, so it is loaded and referenced when not already present.
                    if (!referenceList.Any(r => r.Display.Contains("Microsoft.CSharp.dll")))
                    {
                        var microsoftCSharAssembly = Assembly.Load("Microsoft.CSharp, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                        if (microsoftCSharAssembly != null)
                        {
                            referenceList.Add(MetadataReference.CreateFromFile(string.Format(microsoftCSharAssembly.Location, microsoftCSharAssembly.GetName().Name)));
                        }
                    }

                    var codeString = SourceText.From(csharpCode, Encoding.UTF8, SourceHashAlgorithm.Sha1);
                    // Parsing is pinned to C# 6, so expressions cannot use later language syntax.
                    var options = CSharpParseOptions.Default.WithLanguageVersion(LanguageVersion.CSharp6);

                    var parsedSyntaxTree = SyntaxFactory.ParseSyntaxTree(codeString, options, path: string.Empty);

                    var compilation = CSharpCompilation.Create(Path.GetFileName(dllPath), new[] { parsedSyntaxTree }, referenceList, compileOptions);

                    EmitResult result = compilation.Emit(dllPath);

                    if (!result.Success)
                    {
                        return null;
                    }

                    // The source is saved only after a successful emit, since its presence is what
                    // lets the next call skip compilation.
                    File.WriteAllText(filePath, csharpCode);
                    assembly = Assembly.LoadFrom(dllPath);
                }
                else
                {
                    var dllName = Path.GetFileNameWithoutExtension(dllPath);
                    // The compilation was named after the DLL file name including ".dll", so the
                    // loaded assembly's name carries that extension and must be stripped to match
                    // dllName.
                    assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(asb => Path.GetFileNameWithoutExtension(asb.GetName().Name) == dllName);
                    if (assembly == null)
                    {
                        assembly = Assembly.LoadFrom(dllPath);
                    }
                }

                // The full name matches the GalraRo.Core namespace written into the generated
                // source.
                var instance = assembly.CreateInstance(className);

                if (properties != null)
                {
                    foreach (var kv in properties)
                    {
                        // For an enumerable scope the single Data property receives the whole
                        // scope; otherwise each generated property gets the same-named value from
                        // Scope.
                        MemberHelper.SetValue(instance, kv, Scope is IEnumerable ? Scope : MemberHelper.GetValue(Scope, kv));
                    }
                }

                var instanceType = instance.GetType();

                var method = instanceType.GetMethod("Eval");

                if (Expressions.Any())
                {
                    foreach (var evalExpression in Expressions)
                    {
                        // Binding the compiled method and the shared instance lets
                        // EvaluatorExpression.Execute run it later without recompiling.
                        evalExpression.Method = instanceType.GetMethod(evalExpression.MethodName);
                        evalExpression.Instance = instance;
                    }
                }

                // Eval runs last, after the scope values are set, because the expression reads
                // them.
                Result = method.Invoke(instance, null);

                return Result;
            }
            catch
            {
                // Exceptions from building, loading or running are caught and returned as a
                // message containing the expression, so callers receive a string instead of the
                // expected result.
                return "Falha na(s) expressão(ões) ou propriedade(s): " + Expression;
            }
        }
    }

    /// <summary>
    /// One extra expression compiled as a method of the Evaluator's generated class; Method and
    /// Instance stay null until Evaluator.Execute binds them.
    /// </summary>
    public class EvaluatorExpression
    {
        public EvaluatorExpression(string expression)
        {
            Expression = expression;
        }

        public string Expression { get; set; }

        public object Instance { get; set; }

        public object Execute()
        {
            try
            {
                // Before binding, Method is null, so this returns null instead of throwing.
                var result = Method?.Invoke(Instance, null);
                return result;
            }
            catch (System.Exception e)
            {
                // Reflection wraps exceptions raised inside the invoked method, so the inner
                // message is preferred as the actual cause.
                return $"Expressão: {Expression}, Falha: {e.InnerException?.Message ?? e.Message}";
            }
        }

        public T Execute<T>()
        {
            // Failures come back as a message string, so this cast throws when T cannot hold a
            // string.
            return (T)Execute();
        }

        public MethodInfo Method { get; set; }

        public string MethodName { get; set; }
    }
}
