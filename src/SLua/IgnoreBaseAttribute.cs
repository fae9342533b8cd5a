/*
 * Marker attribute with no data, limited to classes by AttributeUsage.
 */
using System;
namespace SLua
{
    [AttributeUsage(AttributeTargets.Class)]
    public class IgnoreBaseAttribute : Attribute
    {
        public IgnoreBaseAttribute()
        {
        }
    }
}
