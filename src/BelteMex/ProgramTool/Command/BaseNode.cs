/*
 * A tree of command nodes: each node exposes its children and whether it constructs or holds data,
 * and Validate by default recurses into every child.
 */
using System.Collections.Generic;

namespace BelteMex.ProgramTool.Command
{
    public enum RefType
    {
        Constructor,
        Data
    }

    public abstract class BaseNode
    {
        public abstract IEnumerable<BaseNode> Children { get; }

        public abstract RefType NodeType { get; }

        public virtual void Validate()
        {
            foreach (BaseNode child in Children)
            {
                child.Validate();
            }
        }
    }
}
