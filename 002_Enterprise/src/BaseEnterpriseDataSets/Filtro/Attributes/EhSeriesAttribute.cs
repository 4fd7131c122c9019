using System;

namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Indica que uma propriedade é representada por uma série.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class EhSeriesAttribute : Attribute
    {
        /// <summary>
        /// Construtor da classe.
        /// </summary>
        public EhSeriesAttribute()
        {
            
        }

    }
}
