/*
 * Marks a GameObject that MouseEventSystem can grab with the left mouse button and move. EventType
 * chooses how ObjectTransform is moved while the button is held, the system invokes the
 * UnityEvents on press, release and each drag frame, and the hidden hit fields are written by the
 * system at grab time and read while dragging.
 */
using UnityEngine;
using BelteMex.PropertyDrawerLib;
using SLua;
using System;
using UnityEngine.Events;
using BelteMex.ProgramTool;

namespace BelteMex.Operation {
    [CustomLuaClass]
    public class MouseEventObject : MonoBehaviour {
        public MouseEventType EventType;
        public Transform ObjectTransform;
        public Transform OperationTarget;
        [ShowIfCondition("editor_UseRadius")]
        public bool UseRadius;
        [ShowIfCondition("editor_Radius")]
        public float Radius;
        [ShowIfCondition("editor_DragOnCollider")]
        public Collider DragSurface;
        [HideInInspector]
        public Vector3 HitOffset;
        [HideInInspector]
        public Vector3 MouseDownHitPoint;
        [HideInInspector]
        public Vector3 MouseMoveHitPoint;
        [ComponentSelect]
        public Component Data;
        public UnityEvent OnDrag;
        public UnityEvent OnMouseDown;
        public UnityEvent OnMouseUp;

        public bool EnableBeforeDrag;
        [ShowIfCondition("editor_BeforeDrag")]
        public UnityEvent BeforeDrag;

        /// <summary>
        /// When set, GetMouseDownObject uses this entry to choose the object grabbed in place of
        /// this one; a null result makes the system ignore the press.
        /// </summary>
        public GetCloneEntry OnClone;

        [ShowIfCondition("editor_RotateShpere")]
        public float RotateShpereSide = -1;

        [CustomLuaClass]
        public enum MouseEventType {
            /// <summary>
            /// None still gets press and release events, but the system neither moves the object
            /// nor invokes OnDrag.
            /// </summary>
            None,
            Drag,
            RotateAxis,
            RotateShpere,
            DragOnCollider,
        }

        [Serializable]
        public class GetCloneEntry : BelteMex.PropertyDrawerLib.MethodEntry.FunctionEntry<MouseEventObject, MouseEventObject> { }

        public MouseEventObject GetMouseDownObject() {
            if (OnClone.IsEntrySet) {
                return OnClone.Invoke(this);
            }
            else {
                return this;
            }
        }

        /// <summary>
        /// Defaults the moved transform to this object's own when none was assigned.
        /// </summary>
        void Awake() {
            if (ObjectTransform == null) {
                ObjectTransform = GetComponent<Transform>();
            }
        }

        void Start() {

        }
    }
}
