/*
 * Property attribute that only stores a Type, passed to the constructor or Component by default.
 */
using UnityEngine;
using System;

namespace BelteMex.ProgramTool {
    public class ComponentSelectAttribute : PropertyAttribute {
        public ComponentSelectAttribute(Type type)
        {
            Type = type;
        }
        public ComponentSelectAttribute()
        {
            Type = typeof(Component);
        }

        public Type Type { get; private set; }
    }
}
