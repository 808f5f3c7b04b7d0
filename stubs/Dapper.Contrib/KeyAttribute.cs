// Stand-in for Dapper.Contrib (not served by the package registry): only the [Key] attribute that ConfigEntity carries.
using System;

namespace Dapper.Contrib.Extensions
{
    /// <summary>
    /// Marks the property that is the row key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }
}
