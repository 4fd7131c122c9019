/*
 * Marks a property once, with an optional Nome that Utils.GetPropertiesWithAttributeNames returns
 * for each marked property.
 */
using System;

namespace Enterprise.Datasets.Lib
{
    [AttributeUsage(AttributeTargets.Property,
                    AllowMultiple = false)]
    public class SubDatasetAttribute : Attribute
    {
        public string? Nome { get; set; }

        public SubDatasetAttribute()
        {
        }
    }
}
