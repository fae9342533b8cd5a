/*
 * Attribute for classes, structs and enums with a settable Inclusive flag, as AppUtility uses.
 */
using System;
namespace SLua
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum)]
	public class CustomLuaClassAttribute: Attribute
	{
		public bool Inclusive;
		public CustomLuaClassAttribute()
		{
		}
	}
}
