/*
 * Marker attribute with no data; AppUtility puts it on InvokeApp and GetParentFolder.
 */
using System;
namespace SLua
{
    public class DoToLuaAttribute : Attribute
    {
        public DoToLuaAttribute()
        {
        }
    }
}
