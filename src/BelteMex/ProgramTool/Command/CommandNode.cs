/*
 * Abstract node that can be constructed, invoked and cloned; it keeps the owning program, the type
 * Invoke returns, and construction and validation flags that subclasses set.
 */
using System;

namespace BelteMex.ProgramTool.Command
{
    public abstract class CommandNode : BaseNode
    {
        protected ICommandProgram program;
        protected bool constructed;
        protected bool validChecked;
        protected bool valid;

        public CommandNode(ICommandProgram program)
        {
            this.program = program;
        }

        public Type ReturnType { get; protected set; }

        public bool Valid
        {
            get { return valid; }
        }

        public abstract void Construct();

        public abstract object Invoke();

        public abstract CommandNode Clone();
    }
}
