using System;

namespace Enterprise.Fox.Attributes
{
    /// <summary>
    /// Marca um método de uma classe <see cref="FoxClassAttribute"/> que o programa FoxPro chama.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class FoxMethodAttribute : Attribute
    {
    }
}
