/*
 * Turns serialized references, a component plus a method name, into callable delegates or
 * reflected methods. MethodEntryBase holds the target and picks either the component or its
 * GameObject. Each subclass resolves lazily on the first Invoke or IsEntrySet, caches the result
 * behind an inited flag, and rebuilds it on reset. The typed ActionEntry and FunctionEntry
 * variants fall back to a static do-nothing method so Invoke always has a delegate,
 * SingleReturnEntry chooses its delegate type from a serialized tag, and DynamicEntry calls a
 * MethodInfo with an object array.
 */
using System;
using UnityEngine;
using SLua;
namespace BelteMex.PropertyDrawerLib.MethodEntry
{
    [Serializable]
    public abstract class MethodEntryBase
    {
        public bool UseGameObject;
        public Component CurrentComponent;
        public string TargetMethod;

        /// <summary>
        /// The delegate type the target method must match. DynamicEntry returns null because it
        /// binds no delegate.
        /// </summary>
        public abstract Type DelegateType { get; }
        public abstract bool IsEntrySet { get; }
        public abstract void init();
        public abstract void reset();


        /// <summary>
        /// The object that methods are bound on: the component itself, or its GameObject when
        /// UseGameObject is set, which then requires CurrentComponent to be non-null.
        /// </summary>
        protected UnityEngine.Object current
        {
            get
            {
                if (UseGameObject)
                    return CurrentComponent.gameObject;
                return CurrentComponent;
            }
        }
    }

    [Serializable]
    public class SingleReturnEntry : MethodEntryBase
    {
        /// <summary>
        /// Tag for the value the bound method returns. Object and any other untyped tag use
        /// ObjectType instead.
        /// </summary>
        public MethodCommandArgument.ArgType ReturnType;
        public string ObjectType;
        /// <summary>
        /// When set, the bound method takes one string argument, and Input is passed to it on each
        /// call.
        /// </summary>
        public bool WithInput;
        public string Input;
        bool inited;
        Delegate func;

        /// <summary>
        /// Returns Func&lt;TResult&gt;, or Func&lt;string, TResult&gt; when withInput is set, for
        /// the eight value kinds. Any other tag builds the Func from the type loaded from
        /// retTypeString, which must resolve, or MakeGenericType receives null and throws. Example:
        /// Vector3 with input gives Func&lt;string, Vector3&gt;, and Object with a name resolving
        /// to Transform and no input gives Func&lt;Transform&gt;.
        /// </summary>
        public static Type GetDelegateType(MethodCommandArgument.ArgType tp, string retTypeString, bool withInput)
        {
            if (withInput)
            {
                switch (tp)
                {
                    case MethodCommandArgument.ArgType.Boolean:
                        return typeof(Func<string, Boolean>);
                    case MethodCommandArgument.ArgType.Float:
                        return typeof(Func<string, float>);
                    case MethodCommandArgument.ArgType.Integer:
                        return typeof(Func<string, int>);
                    case MethodCommandArgument.ArgType.String:
                        return typeof(Func<string, string>);
                    case MethodCommandArgument.ArgType.Vector2:
                        return typeof(Func<string, Vector2>);
                    case MethodCommandArgument.ArgType.Vector3:
                        return typeof(Func<string, Vector3>);
                    case MethodCommandArgument.ArgType.Vector4:
                        return typeof(Func<string, Vector4>);
                    case MethodCommandArgument.ArgType.Color:
                        return typeof(Func<string, Color>);
                    default:
                        var tp2 = Type.GetType(retTypeString);
                        var tp3 = typeof(Func<,>).MakeGenericType(new Type[] { typeof(string), tp2 });
                        return tp3;
                }
            }
            else
            {
                switch (tp)
                {
                    case MethodCommandArgument.ArgType.Boolean:
                        return typeof(Func<Boolean>);
                    case MethodCommandArgument.ArgType.Float:
                        return typeof(Func<float>);
                    case MethodCommandArgument.ArgType.Integer:
                        return typeof(Func<int>);
                    case MethodCommandArgument.ArgType.String:
                        return typeof(Func<string>);
                    case MethodCommandArgument.ArgType.Vector2:
                        return typeof(Func<Vector2>);
                    case MethodCommandArgument.ArgType.Vector3:
                        return typeof(Func<Vector3>);
                    case MethodCommandArgument.ArgType.Vector4:
                        return typeof(Func<Vector4>);
                    case MethodCommandArgument.ArgType.Color:
                        return typeof(Func<Color>);
                    default:
                        {
                            var tp2 = Type.GetType(retTypeString);
                            var tp3 = typeof(Func<>).MakeGenericType(new Type[] { tp2 });
                            return tp3;
                        }
                }
            }
        }

        public override Type DelegateType
        {
            get { return GetDelegateType(ReturnType, ObjectType, WithInput); }
        }

        /// <summary>
        /// No fallback delegate is stored here, so func may be null afterwards, and both Invoke and
        /// IsEntrySet test for that.
        /// </summary>
        public override void init()
        {
            func = AppUtility.MakeDelegate(DelegateType, current, TargetMethod);
            inited = true;
        }

        /// <summary>
        /// Calls the delegate late-bound through DynamicInvoke, passing Input when WithInput is
        /// set. Without a delegate it returns a zero value for the tag, such as false, 0f, 0, an
        /// empty string, or all-zero vectors and color, and null for Object.
        /// </summary>
        public object Invoke()
        {
            if (!inited)
                init();
            if (func != null)
            {
                if (WithInput)
                {
                    return func.DynamicInvoke(Input);
                    
                }
                else
                {
                    return func.DynamicInvoke();
                }
            }

            switch (ReturnType)
            {
                case MethodCommandArgument.ArgType.Boolean:
                    return false;
                case MethodCommandArgument.ArgType.Float:
                    return 0f;
                case MethodCommandArgument.ArgType.Integer:
                    return 0;
                case MethodCommandArgument.ArgType.String:
                    return string.Empty;
                case MethodCommandArgument.ArgType.Vector2:
                    return new Vector2();
                case MethodCommandArgument.ArgType.Vector3:
                    return new Vector3();
                case MethodCommandArgument.ArgType.Vector4:
                    return new Vector4();
                case MethodCommandArgument.ArgType.Color:
                    return new Color();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Resolves on the first read, and is true only when a delegate was produced.
        /// </summary>
        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                    init();
                return func != null;
            }
        }

        /// <summary>
        /// Returns the cached delegate without resolving, so it is null before the first Invoke,
        /// IsEntrySet or reset.
        /// </summary>
        public Delegate Enrty
        {
            get { return func; }
        }

        /// <summary>
        /// Forces a fresh bind. It is needed after changing the component, method name, tag or
        /// WithInput, because the cached delegate is kept otherwise.
        /// </summary>
        public override void reset()
        {
            inited = false;
            func = null;
            init();
        }
    }

    [Serializable]
    public class ActionEntry : MethodEntryBase
    {
        bool inited;
        /// <summary>
        /// Never null after init, since a failed bind stores the do-nothing default.
        /// </summary>
        Action func;

        public ActionEntry() { }
        /// <summary>
        /// Fallback target, which IsEntrySet recognises by delegate equality.
        /// </summary>
        private static void defaultFunc() { }

        public override Type DelegateType
        {
            get { return typeof(Action); }
        }

        /// <summary>
        /// Replaces a null bind result with defaultFunc, so Invoke needs no null check.
        /// </summary>
        public override void init()
        {
            func = AppUtility.MakeDelegate<Action>(current, TargetMethod);
            if (func == null) func = new Action(defaultFunc);
            inited = true;
        }

        public void Invoke()
        {
            if (!inited)
                init();
            func.Invoke();
        }

        /// <summary>
        /// Delegate equality compares target and method, so a new Action over the static
        /// defaultFunc equals the fallback. The result is therefore false exactly when init stored
        /// the fallback.
        /// </summary>
        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                    init();
                return func != new Action(defaultFunc);
            }
        }

        public Action Enrty
        {
            get { return func; }
        }

        public override void reset()
        {
            inited = false;
            func = null;
            init();
        }
    }

    /// <summary>
    /// Same lazy bind, fallback and equality test as ActionEntry, for a method taking one argument
    /// of type T1.
    /// </summary>
    [Serializable]
    public class ActionEntry<T1> : MethodEntryBase
    {
        bool inited;
        Action<T1> func;

        public ActionEntry() { }
        private static void defaultFunc(T1 t1) { }

        public override Type DelegateType
        {
            get { return typeof(Action<T1>); }
        }

        public override void init()
        {
            func = AppUtility.MakeDelegate<Action<T1>>(current, TargetMethod);
            if (func == null) func = new Action<T1>(defaultFunc);
            inited = true;
        }

        public void Invoke(T1 t1)
        {
            if (!inited)
                init();
            func.Invoke(t1);
        }

        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                    init();
                return func != new Action<T1>(defaultFunc);
            }
        }

        public Action<T1> Enrty
        {
            get { return func; }
        }

        public override void reset()
        {
            inited = false;
            func = null;
            init();
        }
    }

    /// <summary>
    /// Two-argument form of the same pattern.
    /// </summary>
    [Serializable]
    public class ActionEntry<T1, T2> : MethodEntryBase
    {
        bool inited;
        Action<T1, T2> func;

        public ActionEntry() { }
        private static void defaultFunc(T1 t1, T2 t2) { }

        public override Type DelegateType
        {
            get { return typeof(Action<T1, T2>); }
        }

        public override void init()
        {
            func = AppUtility.MakeDelegate<Action<T1, T2>>(current, TargetMethod);
            if (func == null) func = new Action<T1, T2>(defaultFunc);
            inited = true;
        }

        public void Invoke(T1 t1, T2 t2)
        {
            if (!inited)
                init();
            func.Invoke(t1, t2);
        }

        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                    init();
                return func != new Action<T1, T2>(defaultFunc);
            }
        }

        public Action<T1, T2> Enrty
        {
            get { return func; }
        }

        public override void reset()
        {
            inited = false;
            func = null;
            init();
        }
    }

    /// <summary>
    /// Three-argument form of the same pattern.
    /// </summary>
    [Serializable]
    public class ActionEntry<T1, T2, T3> : MethodEntryBase
    {
        bool inited;
        Action<T1, T2, T3> func;

        public ActionEntry() { }
        private static void defaultFunc(T1 t1, T2 t2, T3 t3) { }

        public override Type DelegateType
        {
            get { return typeof(Action<T1, T2, T3>); }
        }

        public override void init()
        {
            func = AppUtility.MakeDelegate<Action<T1, T2, T3>>(current, TargetMethod);
            if (func == null) func = new Action<T1, T2, T3>(defaultFunc);
            inited = true;
        }

        public void Invoke(T1 t1, T2 t2, T3 t3)
        {
            if (!inited)
                init();
            func.Invoke(t1, t2, t3);
        }

        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                    init();
                return func != new Action<T1, T2, T3>(defaultFunc);
            }
        }

        public Action<T1, T2, T3> Enrty
        {
            get { return func; }
        }

        public override void reset()
        {
            inited = false;
            func = null;
            init();
        }
    }

    /// <summary>
    /// Four-argument form of the same pattern.
    /// </summary>
    [Serializable]
    public class ActionEntry<T1, T2, T3, T4> : MethodEntryBase
    {
        bool inited;
        Action<T1, T2, T3, T4> func;

        public ActionEntry() { }
        private static void defaultFunc(T1 t1, T2 t2, T3 t3, T4 t4) { }

        public override Type DelegateType
        {
            get { return typeof(Action<T1, T2, T3, T4>); }
        }

        public override void init()
        {
            func = AppUtility.MakeDelegate<Action<T1, T2, T3, T4>>(current, TargetMethod);
            if (func == null) func = new Action<T1, T2, T3, T4>(defaultFunc);
            inited = true;
        }

        public void Invoke(T1 t1, T2 t2, T3 t3, T4 t4)
        {
            if (!inited)
                init();
            func.Invoke(t1, t2, t3, t4);
        }

        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                    init();
                return func != new Action<T1, T2, T3, T4>(defaultFunc);
            }
        }

        public Action<T1, T2, T3, T4> Enrty
        {
            get { return func; }
        }

        public override void reset()
        {
            inited = false;
            func = null;
            init();
        }
    }


    /// <summary>
    /// Calls a public instance method by reflection with any argument list, so it has no delegate
    /// type. The SLua attributes mark the class, Invoke and reset for the Lua binding.
    /// </summary>
    [Serializable]
    [CustomLuaClass(Inclusive = true)]
    public class DynamicEntry : MethodEntryBase
    {
        /// <summary>
        /// Exact MethodInfo.ToString() text. When it is set, it alone picks the method and
        /// TargetMethod is not consulted.
        /// </summary>
        public string MethodFeature;
        bool inited;
        System.Reflection.MethodInfo method;

        public DynamicEntry() { }
        public override Type DelegateType
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Scans the public instance methods of current. With MethodFeature empty, the first method
        /// that GetMethods lists under TargetMethod is taken, so with overloads the choice depends
        /// on that order; otherwise the exact signature text decides. method stays null when
        /// nothing matches.
        /// </summary>
        public override void init()
        {
            var objType = current.GetType();
            var ms = objType.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            method = null;
            for (int i = 0; i < ms.Length; i++)
            {
                if (string.IsNullOrEmpty(MethodFeature))
                {
                    if (ms[i].Name == TargetMethod)
                    {
                        this.method = ms[i];
                        break;
                    }
                }
                else
                {
                    if (ms[i].ToString() == MethodFeature)
                    {
                        this.method = ms[i];
                        break;
                    }
                }
            }
            inited = true;
        }

        /// <summary>
        /// Passes param straight to the method, so its count and types must match the signature or
        /// the reflection call throws. Returns null when no method was found, and also for a void
        /// method.
        /// </summary>
        [DoToLua()]
        public object Invoke(params object[] param)
        {
            if (!inited)
                init();

            if (method != null)
            {
                return method.Invoke(current, param);
            }

            return null;
        }

        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                    init();
                return method != null;
            }
        }

        public System.Reflection.MethodInfo Enrty
        {
            get { return method; }
        }

        [DoToLua()]
        public override void reset()
        {
            inited = false;
            method = null;
            init();
        }
    }


    /// <summary>
    /// Same pattern for a parameterless method returning Ret. The fallback returns default(Ret).
    /// </summary>
    [Serializable]
    public class FunctionEntry<Ret> : MethodEntryBase
    {
        bool inited;
        Func<Ret> func;

        public FunctionEntry() { }
        private static Ret defaultFunc() { return default(Ret); }

        public override Type DelegateType
        {
            get { return typeof(Func<Ret>); }
        }

        public override void init()
        {
            func = AppUtility.MakeDelegate<Func<Ret>>(current, TargetMethod);
            if (func == null) func = new Func<Ret>(defaultFunc);
            inited = true;
        }

        public Ret Invoke()
        {
            if (!inited)
                init();
            return func.Invoke();
        }

        /// <summary>
        /// A bound method that happens to return default(Ret) still counts as set, because
        /// delegates are compared here rather than their results.
        /// </summary>
        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                    init();
                return func != new Func<Ret>(defaultFunc);
            }
        }

        public Func<Ret> Enrty
        {
            get { return func; }
        }

        public override void reset()
        {
            inited = false;
            func = null;
            init();
        }
    }

    /// <summary>
    /// One-argument form of FunctionEntry, with the same fallback and equality test.
    /// </summary>
    [Serializable]
    public class FunctionEntry<T1, Ret> : MethodEntryBase
    {
        bool inited;
        Func<T1, Ret> func;

        public FunctionEntry() { }
        private static Ret defaultFunc(T1 t1) { return default(Ret); }

        public override Type DelegateType
        {
            get { return typeof(Func<T1, Ret>); }
        }

        public override void init()
        {
            func = AppUtility.MakeDelegate<Func<T1, Ret>>(current, TargetMethod);
            if (func == null) func = new Func<T1, Ret>(defaultFunc);
            inited = true;
        }

        public Ret Invoke(T1 t1)
        {
            if (!inited)
                init();
            return func.Invoke(t1);
        }

        public override bool IsEntrySet
        {
            get
            {
                if (!inited)
                    init();
                return func != new Func<T1, Ret>(defaultFunc);
            }
        }

        public Func<T1, Ret> Enrty
        {
            get { return func; }
        }

        public override void reset()
        {
            inited = false;
            func = null;
            init();
        }
    }
}
