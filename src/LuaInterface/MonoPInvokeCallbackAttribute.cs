/*
 * Attribute that takes a Type in its constructor and keeps it in a private field; it has no other
 * members.
 */
using System;
using System.Reflection.Emit;
using System.Security.Cryptography.X509Certificates;

namespace LuaInterface
{
    public class MonoPInvokeCallbackAttribute : System.Attribute
    {
        private Type type;
        public MonoPInvokeCallbackAttribute(Type t)
        {
            type = t;
        }
    }
}
