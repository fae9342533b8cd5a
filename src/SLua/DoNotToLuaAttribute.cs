/*
 * Marker attribute with no data and no AttributeUsage restriction.
 */
using System;
namespace SLua
{
	public class DoNotToLuaAttribute: Attribute
	{
		public DoNotToLuaAttribute()
		{
		}
	}
}
