/*
 * Marker with no data, allowed once per property and locatable with
 * Utils.GetPropertiesWithAttribute.
 */
using System;

namespace Enterprise.Datasets.Lib
{
    [AttributeUsage(AttributeTargets.Property,
                    AllowMultiple = false)]
    public class ParametroAttribute : Attribute
    {
        public ParametroAttribute()
        {
        }
    }
}
