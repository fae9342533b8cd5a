/*
 * Stores, in serializable fields, a call to a public instance method on a component or its
 * GameObject, and performs that call through reflection. MethodCommandArgument keeps each
 * argument's kind and value in a few shared slots and converts between System types and its
 * ArgType tags; an argument can instead take its value from a SingleReturnEntry at call time.
 * MethodCommand resolves its MethodInfo lazily by name and exact signature text, then builds the
 * argument array and calls the method. reset forces resolution again after fields change.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace BelteMex.PropertyDrawerLib
{
    [Serializable]
    public class MethodCommandArgument
    {
        public enum ArgType { Integer, String, Boolean, Float, Vector2, Vector3, Object, Color, Vector4 }

        public ArgType Type;
        /// <summary>
        /// Holds Integer values, and Boolean values as 0 or 1.
        /// </summary>
        public int IntValue;
        /// <summary>
        /// Holds the text for String arguments and, for Object arguments, the assembly-qualified
        /// type name.
        /// </summary>
        public string StrValue;
        /// <summary>
        /// Vector2, Vector3, Color and Vector4 fill the first two, three or four slots in component
        /// order. Float uses only the first slot.
        /// </summary>
        public float FloatValue,FloatValue2,FloatValue3,FloatValue4;
        public UnityEngine.Object ObjValue = null;


        /// <summary>
        /// When true, Invoke takes the value from FunctionReturn instead of the stored slots.
        /// </summary>
        public bool FromFunctionReturn = false;
        public MethodEntry.SingleReturnEntry FunctionReturn;

        /// <summary>
        /// Maps a System type to its tag. Any type outside the eight listed kinds becomes Object,
        /// and only in that case is strVal overwritten with its assembly-qualified name, so
        /// GetDataType can load it again. Example: typeof(Vector3) returns Vector3 and leaves
        /// strVal alone, while typeof(Transform) writes its name and returns Object.
        /// </summary>
        public static ArgType ReductionDataType(Type type, ref string strVal)
        {
            if (type == typeof(string))
            {
                return ArgType.String;
            }
            else if (type == typeof(int))
            {
                return ArgType.Integer;
            }
            else if (type == typeof(Boolean))
            {
                return ArgType.Boolean;
            }            
            else if( type == typeof(float))
            {
                return ArgType.Float;
            }            
            else if( type == typeof(Vector2))
            {
                return ArgType.Vector2;
            }
            else if( type == typeof(Vector3))
            {
                return ArgType.Vector3;
            }
            else if( type == typeof(Color))
            {
                return ArgType.Color;
            }
            else if( type == typeof(Vector4))
            {
                return ArgType.Vector4;
            }

            strVal = type.AssemblyQualifiedName;

            return ArgType.Object;
        }

        /// <summary>
        /// Reverses ReductionDataType. For Object, the type is loaded from strVal with
        /// Type.GetType, which yields null when the name cannot be resolved.
        /// </summary>
        public static Type GetDataType(ArgType type,string strVal)
        {
            switch (type)
            {
                case ArgType.String:
                    return typeof(string);
                case ArgType.Integer:
                    return typeof(int);
                case ArgType.Boolean:
                    return typeof(Boolean);
                case ArgType.Float:
                    return typeof(float);
                case ArgType.Vector2:
                    return typeof(Vector2);
                case ArgType.Vector3:
                    return typeof(Vector3);
                case ArgType.Color:
                    return typeof(Color);
                case ArgType.Vector4:
                    return typeof(Vector4);
                case ArgType.Object:
                    return System.Type.GetType(strVal);
                default:
                    return null;
            }
        }

        public Type DataType
        {
            get
            {
                return GetDataType(Type, StrValue);
            }
        }

        /// <summary>
        /// Reads the value from the slots chosen by Type. Boolean is true for any nonzero IntValue,
        /// and vectors and colors are assembled from the float slots in order, so a Color reads r,
        /// g, b and a from FloatValue through FloatValue4.
        /// </summary>
        public System.Object Value
        {
            get
            {
                switch (Type)
                {
                    case ArgType.Integer:
                        {
                            return IntValue;
                        }
                    case ArgType.String:
                        {
                            return StrValue;
                        }
                    case ArgType.Boolean:
                        {
                            return IntValue != 0;
                        }
                    case ArgType.Float:
                        {
                            return FloatValue;
                        }
                    case ArgType.Vector2:
                        {
                            return new Vector2(FloatValue, FloatValue2);
                        }
                    case ArgType.Vector3:
                        {
                            return new Vector3(FloatValue, FloatValue2, FloatValue3);
                        }
                    case ArgType.Color:
                        {
                            return new Color(FloatValue, FloatValue2, FloatValue3, FloatValue4);
                        }
                    case ArgType.Vector4:
                        {
                            return new Vector4(FloatValue, FloatValue2, FloatValue3, FloatValue4);
                        }
                    case ArgType.Object:
                        {
                            return ObjValue;
                        }
                    default: return null;
                }
            }
            // Writes through direct casts, so the boxed value must be exactly the tagged type; a
            // boxed int given to a Float argument, for example, throws InvalidCastException.
            // Object uses as, so anything that is not a UnityEngine.Object is stored as null.
            // Slots the tag does not use keep their old contents.
            set
            {
                switch (Type)
                {
                    case ArgType.Integer:
                        IntValue = (int)value;
                        break;
                    case ArgType.String:
                        StrValue = (string)value;
                        break;
                    case ArgType.Boolean:
                        if ((bool)value)
                        {
                            IntValue = 1;
                        }
                        else IntValue = 0;
                        break;
                    case ArgType.Float:
                        FloatValue = (float)value;
                        break;
                    case ArgType.Vector2:
                        {
                            Vector2 v2 = (Vector2)value;
                            FloatValue = v2.x;
                            FloatValue2 = v2.y;
                        }
                        break;
                    case ArgType.Vector3:
                        {
                            Vector3 v3 = (Vector3)value;
                            FloatValue = v3.x;
                            FloatValue2 = v3.y;
                            FloatValue3 = v3.z;
                        }
                        break;
                    case ArgType.Color:
                        {
                            Color v4 = (Color)value;
                            FloatValue = v4.r;
                            FloatValue2 = v4.g;
                            FloatValue3 = v4.b;
                            FloatValue4 = v4.a;
                        }
                        break;
                    case ArgType.Vector4:
                        {
                            Vector4 v4 = (Vector4)value;
                            FloatValue = v4.x;
                            FloatValue2 = v4.y;
                            FloatValue3 = v4.z;
                            FloatValue4 = v4.w;
                        }
                        break;
                    case ArgType.Object:
                        ObjValue = value as UnityEngine.Object;
                        break;
                }
            }
        }
    }

    [Serializable]
    public class MethodCommand
    {
        /// <summary>
        /// When set, the method is looked up and invoked on the component's GameObject instead of
        /// on the component.
        /// </summary>
        public bool UseGameObject;
        public Component CurrentComponent;
        public string TargetMethod;
        /// <summary>
        /// Must be true before a command with GenericTypes entries will resolve or run.
        /// GenericTypes itself must not be null, because both init and Invoke read its Length.
        /// </summary>
        public bool IsGenericTypeMaked;
        /// <summary>
        /// Type names loaded with Type.GetType and used to close a generic method definition.
        /// </summary>
        public string[] GenericTypes;
        /// <summary>
        /// Exact MethodInfo.ToString() text of the chosen overload. The name alone does not select
        /// a method.
        /// </summary>
        public string MethodInfo;
        public MethodCommandArgument[] Arguments;        
        public bool Folder;
        /// <summary>
        /// Set after a resolution attempt, even one that found nothing, so a missing method is not
        /// searched for again until reset.
        /// </summary>
        bool inited;
        MethodInfo mi;

        public MethodCommand()
        {
            
        }

        /// <summary>
        /// Clears the cached method and resolves it again from the current fields.
        /// </summary>
        public void reset()
        {
            inited = false;
            mi = null;
            init();
        }

        /// <summary>
        /// When any guard fails, nothing is resolved and inited stays false. Otherwise the first
        /// public instance method whose name and signature text both match is taken, and a generic
        /// definition is closed with the types loaded from GenericTypes.
        /// </summary>
        void init()
        {
            if (CurrentComponent != null)
            {
                if (!string.IsNullOrEmpty(TargetMethod))
                {
                    if (GenericTypes.Length == 0 || IsGenericTypeMaked)
                    {
                        var types = new Type[Arguments.Length];
                        for (int i = 0; i < Arguments.Length; i++)
                        {
                            types[i] = Arguments[i].DataType;
                        }
                        object obj;
                        if (UseGameObject)
                            obj = CurrentComponent.gameObject;
                        else
                            obj = CurrentComponent;
                        var mis = obj.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance);

                        var gts = new Type[GenericTypes.Length];
                        for (int i = 0; i < gts.Length; i++)
                        {
                            gts[i] = Type.GetType(GenericTypes[i]);
                        }


                        for (int i = 0; i < mis.Length; i++)
                        {
                            var mi = mis[i];
                            if( mi.Name == TargetMethod)
                            {
                                if (MethodInfo == mi.ToString())
                                {
                                    if (mi.IsGenericMethodDefinition)
                                    {
                                        mi = mi.MakeGenericMethod(gts);
                                    }
                                    this.mi = mi;
                                    break;
                                }
                                
                            }
                        }
                        inited = true;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same guards as init, and returns null when they fail or no method was found.
        /// Arguments are evaluated in order, each from its FunctionReturn entry or its stored
        /// Value, so return entries run again on every call. A void method yields null.
        /// </summary>
        public object Invoke()
        {
            if (CurrentComponent != null)
            {
                if (!string.IsNullOrEmpty(TargetMethod))
                {
                    if (GenericTypes.Length == 0 || IsGenericTypeMaked)
                    {
                        if (!inited)
                            init();

                        var p = new object[Arguments.Length];
                        for (int i = 0; i < Arguments.Length; i++)
                        {
                            if (Arguments[i].FromFunctionReturn)
                            {
                                p[i] = Arguments[i].FunctionReturn.Invoke();
                            }
                            else
                            {
                                p[i] = Arguments[i].Value;
                            }
                        }
                        object obj;
                        if (UseGameObject)
                            obj = CurrentComponent.gameObject;
                        else obj = CurrentComponent;
                        return mi != null ? mi.Invoke(obj, p) : null;
                    }
                }
            }
            return null;
        }
    }
}
