/*
 * Maps between system types and DataType in both directions, and defines DataNode, a leaf that
 * returns one stored value when invoked. Default or DefaultEnum sets the type, a zero value and
 * the constructed flag, and returns the node for chaining; Validate then marks it valid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelteMex.ProgramTool.Command
{
    public enum DataType
    {
        Unknown,
        Empty,
        Enum,
        Integer,
        Float,
        String,
        Boolean,
        Vector2,
        Vector3,
        Vector4,
        Color,
        Object
    }

    public static class DataValue
    {
        public static DataType GetDataType(Type type)
        {
            // Enum is tested before int, so any enum type maps to Enum; unlisted types such as
            // double give Unknown, and any UnityEngine.Object subclass, such as GameObject, gives
            // Object.
            if (type == null)
                return DataType.Unknown;
            if (type.IsEnum)
                return DataType.Enum;
            if (type == typeof(int))
                return DataType.Integer;
            if (type == typeof(float))
                return DataType.Float;
            if (type == typeof(string))
                return DataType.String;
            if (type == typeof(bool))
                return DataType.Boolean;
            if (type == typeof(Vector2))
                return DataType.Vector2;
            if (type == typeof(Vector3))
                return DataType.Vector3;
            if (type == typeof(Vector4))
                return DataType.Vector4;
            if (type == typeof(Color))
                return DataType.Color;
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                return DataType.Object;
            return DataType.Unknown;
        }

        public static Type GetSystemType(DataType type)
        {
            switch (type)
            {
                case DataType.Integer: return typeof(int);
                case DataType.Float: return typeof(float);
                case DataType.String: return typeof(string);
                case DataType.Boolean: return typeof(bool);
                case DataType.Vector2: return typeof(Vector2);
                case DataType.Vector3: return typeof(Vector3);
                case DataType.Vector4: return typeof(Vector4);
                case DataType.Color: return typeof(Color);
                case DataType.Object: return typeof(UnityEngine.Object);
                // Enum, Empty and Unknown fall back to object; an enum node gets its own type from
                // DefaultEnum.
                default: return typeof(object);
            }
        }
    }

    /// <summary>
    /// Holds a value of a plain data type; Invoke returns it.
    /// </summary>
    public class DataNode : CommandNode
    {
        private DataType dataType;
        private object value;

        public DataNode(ICommandProgram program) : base(program)
        {
        }

        public object Value
        {
            get { return value; }
            set
            {
                this.value = value;
                // ReturnType follows the runtime type, so an Object node given a Texture2D reports
                // Texture2D; null falls back to the declared type. dataType and the flags are left
                // as they are.
                ReturnType = value != null ? value.GetType() : DataValue.GetSystemType(dataType);
            }
        }

        public DataNode Default(DataType type)
        {
            dataType = type;
            ReturnType = DataValue.GetSystemType(type);
            // Strings start empty rather than null; value types start at their zero value, e.g.
            // Vector3 (0, 0, 0); Object, Empty and Unknown start null.
            if (type == DataType.String)
                value = string.Empty;
            else if (ReturnType.IsValueType)
                value = Activator.CreateInstance(ReturnType);
            else
                value = null;
            Construct();
            return this;
        }

        public DataNode DefaultEnum(Type enumType)
        {
            dataType = DataType.Enum;
            ReturnType = enumType;
            // The enum's zero value, whether or not a member has that value.
            value = Activator.CreateInstance(enumType);
            Construct();
            return this;
        }

        public static bool IsNullObject(CommandNode node)
        {
            DataNode data = node as DataNode;
            // The cast to UnityEngine.Object makes == use Unity's overload, which also counts
            // destroyed objects as null; other node kinds and data types give false.
            return data != null && data.dataType == DataType.Object && (data.value as UnityEngine.Object) == null;
        }

        public override IEnumerable<BaseNode> Children
        {
            get { yield break; }
        }

        public override RefType NodeType
        {
            get { return RefType.Data; }
        }

        public override void Construct()
        {
            // Resets validChecked so a validation check is due again.
            constructed = true;
            validChecked = false;
        }

        public override object Invoke()
        {
            return value;
        }

        public override void Validate()
        {
            // Valid exactly when constructed; a leaf has no children to check.
            valid = constructed;
            validChecked = true;
        }

        public override CommandNode Clone()
        {
            var node = new DataNode(program);
            node.dataType = dataType;
            // The value reference is shared, not copied; Construct makes the clone constructed
            // even if the original was not.
            node.value = value;
            node.ReturnType = ReturnType;
            node.Construct();
            return node;
        }
    }
}
