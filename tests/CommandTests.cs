/*
 * Builds BelteMex command and method-entry objects against objects made in an ad-hoc scene,
 * invokes them, and checks the effects on those objects. MethodCommand instances come from the
 * Command helper, and an ObjectCommand chains several of them so that one Invoke runs them all.
 * The entry types are checked twice: unset, where they must return defaults, and set, where they
 * must reach the Probe component's methods. ConstructorNode tests go through Node and Valid: a
 * node gets its type, is bound to a constructor signature, and has InitValue run, in that order.
 * Validate must run before Valid is read.
 */
using System;
using System.Collections.Generic;
using BelteMex;
using BelteMex.ProgramTool.Command;
using BelteMex.PropertyDrawerLib;
using BelteMex.PropertyDrawerLib.MethodEntry;
using BelteMex.Tween;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ArgType = BelteMex.PropertyDrawerLib.MethodCommandArgument.ArgType;

namespace Tests
{
    /// <summary>
    /// Inherits LibraryTest, so each test runs alone and its Dispose loads an empty scene
    /// afterwards.
    /// </summary>
    public class CommandTests : LibraryTest
    {
        /// <summary>
        /// Component whose public methods the entries find by name: Call counts its invocations and
        /// Twice returns its argument doubled.
        /// </summary>
        public class Probe : MonoBehaviour
        {
            public int Calls;

            public void Call()
            {
                Calls++;
            }

            public string Twice(string s)
            {
                return s + s;
            }
        }

        /// <summary>
        /// GenericTypes is an empty array so the command counts as non-generic; info is the
        /// method's signature in the text form that MethodInfo.ToString gives, e.g. "Void
        /// set_localScale(UnityEngine.Vector3)".
        /// </summary>
        static MethodCommand Command(Component on, bool useGameObject, string method, string info, params MethodCommandArgument[] arguments)
        {
            return new MethodCommand { CurrentComponent = on, UseGameObject = useGameObject, TargetMethod = method, MethodInfo = info, GenericTypes = new string[0], Arguments = arguments };
        }

        // An ObjectCommand runs its commands as the menu buttons' do: a value, a function's return, the GameObject.
        [Fact]
        public void ObjectCommand_InvokesEveryCommand()
        {
            // Declared outside because the builder lambda only runs inside LoadScene, and the
            // assertions need its objects afterwards.
            ObjectCommand command = null;
            Transform a = null, b = null;
            LoadScene(() =>
            {
                command = new GameObject("Command", typeof(ObjectCommand)).GetComponent<ObjectCommand>();
                a = new GameObject("A").transform;
                a.localPosition = new Vector3(1, 2, 3);
                b = new GameObject("B").transform;
                // Reads a.localPosition through its property getter each time the entry is
                // invoked, so b's position comes from a at invoke time.
                SingleReturnEntry position = new SingleReturnEntry { CurrentComponent = a, TargetMethod = "get_localPosition", ReturnType = ArgType.Vector3 };
                // The first command scales b from three floats to (2, 2, 2), the second copies a's
                // (1, 2, 3) into b through the function-return argument, and the third targets b's
                // GameObject (useGameObject true) with a Boolean held as IntValue 0, i.e. false.
                command.Commands = new[]
                {
                    Command(b, false, "set_localScale", "Void set_localScale(UnityEngine.Vector3)",
                        new MethodCommandArgument { Type = ArgType.Vector3, FloatValue = 2, FloatValue2 = 2, FloatValue3 = 2 }),
                    Command(b, false, "set_localPosition", "Void set_localPosition(UnityEngine.Vector3)",
                        new MethodCommandArgument { Type = ArgType.Vector3, FromFunctionReturn = true, FunctionReturn = position }),
                    Command(b, true, "SetActive", "Void SetActive(Boolean)", new MethodCommandArgument { Type = ArgType.Boolean, IntValue = 0 })
                };
            });

            command.Invoke();

            Assert.Equal(new Vector3(2, 2, 2), b.localScale);
            Assert.Equal(new Vector3(1, 2, 3), b.localPosition);
            Assert.False(b.gameObject.activeSelf);
        }

        [Fact]
        public void MethodCommand_RunsOnlyWhenSet_AndGenericOnlyWhenMade()
        {
            Image image = null;
            LoadScene(() => image = new GameObject("Image", typeof(Image)).GetComponent<Image>());
            // A generic GetComponent call whose type argument is given as an assembly-qualified
            // name.
            MethodCommand generic = Command(image, true, "GetComponent", "T GetComponent[T]()");
            generic.GenericTypes = new[] { typeof(Image).AssemblyQualifiedName };

            // Until IsGenericTypeMaked is set the generic command returns null; after that it
            // returns the Image itself.
            Assert.Null(generic.Invoke());
            generic.IsGenericTypeMaked = true;
            Assert.Same(image, generic.Invoke());
            // A command with no component, or with an empty method name, returns null instead of
            // calling anything.
            Assert.Null(Command(null, false, "get_name", "System.String get_name()").Invoke());
            Assert.Null(Command(image, false, "", "System.String get_name()").Invoke());
        }

        [Fact]
        public void Entries_WhenUnset_DoNothingAndGiveDefaults()
        {
            Image image = null;
            LoadScene(() => image = new GameObject("Image", typeof(Image)).GetComponent<Image>());
            ActionEntry action = new ActionEntry();
            ActionEntry<int, string> action2 = new ActionEntry<int, string> { CurrentComponent = image, TargetMethod = "" };
            FunctionEntry<int> function = new FunctionEntry<int>();
            FunctionEntry<string, Transform> function1 = new FunctionEntry<string, Transform>();
            DynamicEntry dynamic = new DynamicEntry { CurrentComponent = image, TargetMethod = "NoSuchMethod" };

            // None counts as set: no target at all, an empty method name, or a method name the
            // component does not have.
            Assert.False(action.IsEntrySet || action2.IsEntrySet || function.IsEntrySet || function1.IsEntrySet || dynamic.IsEntrySet);
            action.Invoke();
            action2.Invoke(1, "a");
            Assert.Equal(0, function.Invoke());
            Assert.Null(function1.Invoke("a"));
            Assert.Null(dynamic.Invoke());
            ArgType[] types = { ArgType.Integer, ArgType.String, ArgType.Boolean, ArgType.Float, ArgType.Vector2, ArgType.Vector3, ArgType.Vector4, ArgType.Color };
            // An unset SingleReturnEntry returns the default of its ReturnType; String gives ""
            // rather than null, as the expected array shows.
            object[] defaults = Array.ConvertAll(types, t => new SingleReturnEntry { ReturnType = t }.Invoke());
            Assert.Equal(new object[] { 0, "", false, 0f, Vector2.zero, Vector3.zero, new Vector4(), new Color() }, defaults);
        }

        [Fact]
        public void Entries_WhenSet_CallTheirMethods()
        {
            Probe probe = null;
            LoadScene(() => probe = new GameObject("Probe", typeof(Probe)).GetComponent<Probe>());
            ActionEntry call = new ActionEntry { CurrentComponent = probe, TargetMethod = "Call" };
            // SetActive belongs to GameObject, so UseGameObject makes the entry look it up on the
            // probe's GameObject.
            ActionEntry<bool> setActive = new ActionEntry<bool> { UseGameObject = true, CurrentComponent = probe, TargetMethod = "SetActive" };
            FunctionEntry<string, string> twice = new FunctionEntry<string, string> { CurrentComponent = probe, TargetMethod = "Twice" };
            // WithInput passes the stored Input "ab" to Twice, so Invoke takes no argument and
            // returns "abab".
            SingleReturnEntry withInput = new SingleReturnEntry { CurrentComponent = probe, TargetMethod = "Twice", ReturnType = ArgType.String, WithInput = true, Input = "ab" };
            // Chosen by its full signature in MethodFeature rather than by TargetMethod; given
            // typeof(Probe) it returns the probe component.
            DynamicEntry getComponent = new DynamicEntry { UseGameObject = true, CurrentComponent = probe, MethodFeature = "UnityEngine.Component GetComponent(System.Type)" };

            Assert.True(call.IsEntrySet && setActive.IsEntrySet && twice.IsEntrySet && withInput.IsEntrySet && getComponent.IsEntrySet);
            call.Invoke();
            Assert.Equal(1, probe.Calls);
            Assert.Equal("xx", twice.Invoke("x"));
            Assert.Equal("abab", withInput.Invoke());
            Assert.Same(probe, getComponent.Invoke(typeof(Probe)));
            // DelegateInformation turns the named method into a typed delegate that can be called
            // directly.
            Assert.Equal("okok", new DelegateInformation { TargetBehaviour = probe, TargetMethod = "Twice" }.DelegateMethod<Func<string, string>>()("ok"));
            setActive.Invoke(false);
            Assert.False(probe.gameObject.activeSelf);
        }

        /// <summary>
        /// Constructor target whose three parameters are of different kinds: a Unity object, an
        /// enum and a generic list.
        /// </summary>
        public class Holder
        {
            public readonly Transform Target;
            public readonly LoopType Loop;
            public readonly List<int> Items;

            public Holder(Transform target, LoopType loop, List<int> items)
            {
                Target = target;
                Loop = loop;
                Items = items;
            }
        }

        /// <summary>
        /// Default, Bind and InitValue run in that order; the tests then read or replace
        /// node.Parameters.
        /// </summary>
        static ConstructorNode Node(Type type, string constructor)
        {
            ConstructorNode node = new ConstructorNode(null).Default(type);
            node.Bind(constructor);
            node.InitValue();
            return node;
        }

        /// <summary>
        /// Validate runs first because Valid only reports the result of the last validation.
        /// </summary>
        static bool Valid(CommandNode node)
        {
            node.Validate();
            return node.Valid;
        }

        // A constructor node bound to Vector3(x, y, z) with data nodes; its clone is independent.
        [Fact]
        public void ConstructorNode_BindsValidatesInvokesAndClones()
        {
            // Each of the three float parameters is a DataNode, set to 1, 2 and 3.
            ConstructorNode node = Node(typeof(Vector3), "Void .ctor(Single, Single, Single)");
            for (int i = 0; i < 3; i++)
            {
                ((DataNode)node.Parameters[i]).Value = i + 1f;
            }

            Assert.True(Valid(node));
            Assert.Equal(new Vector3(1, 2, 3), node.Invoke());
            // Setting the copy's first parameter to 9 gives (9, 2, 3) while the original still
            // gives (1, 2, 3), so the clone shares no parameter nodes.
            ConstructorNode copy = (ConstructorNode)node.Clone();
            ((DataNode)copy.Parameters[0]).Value = 9f;
            Assert.True(Valid(copy));
            Assert.Equal(new Vector3(9, 2, 3), copy.Invoke());
            Assert.Equal(new Vector3(1, 2, 3), node.Invoke());
        }

        [Fact]
        public void ConstructorNode_RefusesWrongParametersAndGenericArguments()
        {
            ConstructorNode holder = Node(typeof(Holder), "Void .ctor(UnityEngine.Transform, BelteMex.Tween.LoopType, System.Collections.Generic.List`1[System.Int32])");
            // Before its list parameter is replaced, the Holder node does not validate.
            Assert.False(Valid(holder.Clone()));
            ConstructorNode list = new ConstructorNode(null).Default(typeof(List<>));
            list.InitValue();
            // An open List<> cannot be closed until its type argument is filled in; with int it
            // can.
            Assert.False(list.MakeGeneric());
            list.GenericTypes[0] = typeof(int);
            Assert.True(list.MakeGeneric());
            list.Bind("Void .ctor()");
            list.InitValue();
            // The List<int> node built above replaces the third parameter; the first two stay as
            // InitValue left them.
            holder.Parameters[2] = list;

            ConstructorNode good = (ConstructorNode)holder.Clone();
            Assert.True(Valid(good));
            // The Transform parameter was never given a value, so Target is null, and the list
            // comes from the parameterless constructor, so it is empty.
            Holder made = (Holder)good.Invoke();
            Assert.Null(made.Target);
            Assert.Empty(made.Items);
            // Each of the following clones breaks one rule: a GameObject where a Transform is
            // expected, an Integer data node where the LoopType enum is expected, and a missing
            // third parameter.
            ConstructorNode wrongObject = (ConstructorNode)holder.Clone();
            ((DataNode)wrongObject.Parameters[0]).Value = new GameObject("Go");
            Assert.False(Valid(wrongObject));
            ConstructorNode wrongData = (ConstructorNode)holder.Clone();
            wrongData.Parameters[1] = new DataNode(null).Default(DataType.Integer);
            Assert.False(Valid(wrongData));
            ConstructorNode tooFew = (ConstructorNode)holder.Clone();
            tooFew.Parameters.RemoveAt(2);
            Assert.False(Valid(tooFew));
            // Holder has no parameterless constructor, so binding to one leaves the node invalid.
            Assert.False(Valid(Node(typeof(Holder), "Void .ctor()")));
            // Nullable<T> only accepts value types, so closing it over string fails.
            ConstructorNode nullable = new ConstructorNode(null).Default(typeof(Nullable<>));
            nullable.InitValue();
            nullable.GenericTypes[0] = typeof(string);
            Assert.False(nullable.MakeGeneric());
        }
    }
}
