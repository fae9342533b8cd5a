/*
 * Creates instances of a chosen type through reflection, as a node in a command tree. A caller
 * sets Type, closes a generic definition with MakeGeneric after filling GenericTypes, picks a
 * public constructor through the Constructor setter or Bind, and calls InitValue to create one
 * default DataNode child per constructor parameter. Validate must run before Invoke. It checks the
 * children once per construction and allocates the argument array that Invoke fills.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using System.Linq;

namespace BelteMex.ProgramTool.Command
{
    /// <summary>
    /// Provides a type constructor to return a value of the type.
    /// Corresponding with C# constructor usage.
    /// </summary>
    public class ConstructorNode : CommandNode
    {
        public Type Type;
        /// <summary>
        /// Holds one slot per type argument of an open Type, and MakeGeneric refuses to close the
        /// type while any slot is null.
        /// </summary>
        public List<Type> GenericTypes = new List<Type>();
        public List<CommandNode> Parameters = new List<CommandNode> ();
        private ConstructorInfo ctr;
        /// <summary>
        /// Allocated by Validate with one entry per parameter, then reused by every Invoke call.
        /// </summary>
        private object[] paramList;

        public ConstructorNode(ICommandProgram program) : base(program)
        {            
        }
        
        public ConstructorInfo Constructor
        {
            get{ return ctr; }
            // A value is accepted only if it differs from the current one or the node is not yet
            // constructed, and a non-null constructor must have been obtained from the current
            // Type; any other value is ignored without error. Parameters are not rebuilt here, so
            // the children stay as they were until InitValue runs.
            set
            {
                if ( ( ctr != value) || !constructed)
                {
                    if (value != null)
                    {
                        if (value.ReflectedType == Type )
                        {
                            ctr = value;
                            Construct();
                        }
                    }
                    else
                    {
                        ctr = null;
                        Construct();
                    }
                }
            }
        }
        /// <summary>
        /// A null type falls back to Default(). Either way no constructor is chosen, and the node
        /// is returned for chaining.
        /// </summary>
        public ConstructorNode Default(Type type)
        {
            if (type == null)
            {
                return Default();
            }
            Type = type;
            ctr = null;
            ReturnType = type;
            Construct();
            return this;
        }

        public ConstructorNode Default()
        {
            Type = typeof(object);
            ctr = null;
            ReturnType = typeof(object);
            Construct();
            return this;
        }

        /// <summary>
        /// Picks the public instance constructor whose ToString() text equals fullname exactly, or
        /// clears the choice when nothing matches. Open generic definitions are left untouched.
        /// Parameters and the constructed flag do not change.
        /// </summary>
        public void Bind( string fullname)
        {
            if (Type.IsGenericTypeDefinition)
                return;
            var cs = Type.GetConstructors(BindingFlags.Public | BindingFlags.Instance );
            int idx = -1;
            for (int i = 0; i < cs.Length; i++)
            {
                if ( cs[i].ToString() == fullname)
                {
                    idx = i;
                    break;
                }
            }
            if (idx >= 0)
            {
                ctr = cs[idx];
                ReturnType = Type;
            }
            else
            {
                ctr = null;
                ReturnType = Type;
            }
        }


                
        /// <summary>
        /// Returns true when nothing needs closing, including a later call after a success, since
        /// Type is closed by then. Returns false and leaves Type open while any argument slot is
        /// null, or when MakeGenericType throws, for example on a constraint violation.
        /// </summary>
        public bool MakeGeneric()
        {
            ReturnType = Type;
            if (!Type.IsGenericType)
                return true;
            if (!Type.IsGenericTypeDefinition)
                return true;
            for (int i = 0; i < GenericTypes.Count; i++)
            {
                if (GenericTypes[i] == null)
                    return false;
            }
            try
            {
                var gt = Type.MakeGenericType(GenericTypes.ToArray());
                if (gt != null)
                {
                    Type = gt;
                    ReturnType = gt;
                    return true;
                }
                else return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Appends one default DataNode per constructor parameter in declaration order, so
        /// Parameters must be cleared first and ctr must be set. Types that DataValue cannot
        /// classify get an Empty placeholder, and enum parameters keep their concrete enum type.
        /// </summary>
        private void initMethod()
        {
            var ps = ctr.GetParameters();
            for (int i = 0; i < ps.Length; i++)
            {
                var tp = DataValue.GetDataType(ps[i].ParameterType);
                if (tp == DataType.Unknown)
                {
                    Parameters.Add(new DataNode(program).Default(DataType.Empty));
                }else if (tp == DataType.Enum)
                {
                    Parameters.Add(new DataNode(program).DefaultEnum( ps[i].ParameterType));
                }
                else
                {
                    Parameters.Add(new DataNode(program).Default(tp));
                }
            }
            ReturnType = Type;
        }
        /// <summary>
        /// An open generic gets one null slot per type argument and no parameters. A type without a
        /// constructor gets no parameters. Otherwise the constructor's parameters are rebuilt from
        /// scratch.
        /// </summary>
        public void InitValue()
        {
            if (Type.IsGenericTypeDefinition)
            {
                GenericTypes.Clear();
                Parameters.Clear();
                var gts = Type.GetGenericArguments();
                for (int i = 0; i < gts.Length;i++ )
                {
                    GenericTypes.Add(null);
                }
                ReturnType = Type;
            }
            else if (ctr == null)
            {
                Parameters.Clear();
                ReturnType = Type;
            }
            else
            {
                Parameters.Clear();
                initMethod();
            }
            Construct();
        }


        public override IEnumerable<BaseNode> Children
        {
            get
            {
                for (int i = 0; i < Parameters.Count; i++)
                {
                    yield return Parameters[i];
                }
            }
        }

        public override RefType NodeType
        {
            get
            {
                return RefType.Constructor;
            }
        }

        public override void Construct()
        {
            constructed = true;
        }


        /// <summary>
        /// When ctr is set, paramList must already exist with a matching length, and only Validate
        /// provides it.
        /// </summary>
        public override object Invoke()
        {
            if (ctr != null)
            {
                for (int i = 0; i < paramList.Length; i++)
                {
                    paramList[i] = Parameters[i].Invoke();
                }
                return ctr.Invoke(paramList);
            }
            else
                return null;
        }

        /// <summary>
        /// Evaluated once, until validChecked is cleared. The node is valid only with a
        /// constructor, equal parameter and child counts, and each child's ReturnType assignable to
        /// its parameter; a UnityEngine.Object parameter also accepts a child that DataNode reports
        /// as a null object. Example: a (float, string) constructor with children returning float
        /// and int is invalid at the second slot, yet paramList is still allocated because the
        /// counts match.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            if (constructed && !validChecked)
            {
                if (ctr != null)
                {
                    valid = true;
                    var ps = ctr.GetParameters();
                    if (ps.Length == Parameters.Count)
                    {
                        for (int i = 0; i < Parameters.Count; i++)
                        {
                            if (typeof(UnityEngine.Object).IsAssignableFrom(ps[i].ParameterType))
                            {
                                if (DataNode.IsNullObject(Parameters[i]))
                                    continue;
                            }

                            if ( !ps[i].ParameterType.IsAssignableFrom(Parameters[i].ReturnType))
                            {
                                valid = false;
                            }
                        }
                        paramList = new object[Parameters.Count];
                    }
                    else
                    {
                        valid = false;
                    }
                }
                else
                {
                    valid = false;
                }
                validChecked = true;
            }
        }

        /// <summary>
        /// Parameter nodes are deep-cloned, while the constructor and the generic argument types
        /// are shared. The copy starts unvalidated, so its own Validate allocates a separate
        /// argument buffer.
        /// </summary>
        public override CommandNode Clone()
        {
            var ctrnode = new ConstructorNode(program);
            ctrnode.constructed = true;
            ctrnode.validChecked = false;
            ctrnode.ReturnType = ReturnType;
            ctrnode.Type = Type;
            ctrnode.ctr = ctr;
            ctrnode.GenericTypes.AddRange(GenericTypes);
            for (int i = 0; i < Parameters.Count; i++)
            {
                ctrnode.Parameters.Add(Parameters[i].Clone());
            }
            return ctrnode;
        }
    }
}
