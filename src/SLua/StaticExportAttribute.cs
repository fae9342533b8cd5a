/*
 * Marker attribute with no data, limited to methods by AttributeUsage.
 */
using System;

namespace SLua
{
    [AttributeUsage(AttributeTargets.Method)]
    public class StaticExportAttribute : Attribute
    {
        public StaticExportAttribute() { }
    }
}
