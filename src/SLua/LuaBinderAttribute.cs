/*
 * Attribute whose only data is an integer order given to its constructor.
 */
using System;
namespace SLua
{
	public class LuaBinderAttribute : Attribute
	{
		public int order;
		public LuaBinderAttribute(int order)
		{
			this.order = order;
		}
	}
}
