/*
 * Turns left-mouse presses into grabs of MouseEventObject components and moves the grabbed object
 * each frame while the button stays down. On press Update raycasts from TargetCamera, stores the
 * grab in ObjectOnHandle with its hit point and offset, and on later frames projects the cursor
 * onto a plane, circle, sphere or collider chosen by the object's EventType. SetHitObject starts a
 * grab from code, LockFrame skips whole Updates, and Deactive/Active form a nesting counter that
 * disables the component and drops any grab.
 */
using UnityEngine;
using SLua;
using BelteMex.PropertyDrawerLib;
using UnityEngine.Events;

namespace BelteMex.Operation {
    [CustomLuaClass]
    public class MouseEventSystem : MonoBehaviour {
        public Camera TargetCamera;
        public bool UseLayerMask;
        [ShowIfCondition("editor_UseLayerMask")]
        public LayerMask LayerMask;
        public MouseEventObject ObjectOnHandle;

        public UnityEvent OnMouseDown;
        public UnityEvent OnMouseUp;

        /// <summary>
        /// Remaining Updates to skip entirely, press and release detection included.
        /// </summary>
        int lockFrame;

        /// <summary>
        /// IsMouseDown as it stood at the end of the previous Update; drag handling needs it, so
        /// nothing moves on the press frame itself.
        /// </summary>
        public bool IsLastMouseDown;
        public bool IsMouseDown;
        int deactiveDepth;

        public void SetHitObject(MouseEventObject obj)
        {
            SetHitObject(obj, true);
        }
        /// <summary>
        /// Grabs obj from code by casting the cursor ray at each collider on obj and keeping the
        /// nearest hit; if none hit, nothing changes. Unlike a click it skips GetMouseDownObject
        /// and invokes only obj.OnMouseDown, and only when do_down is true.
        /// </summary>
        public void SetHitObject(MouseEventObject obj, bool do_down) {
            Ray ray_touch = TargetCamera.ScreenPointToRay(Input.mousePosition);
            Collider[] colliders = obj.GetComponents<Collider>();
            RaycastHit rayhit, _rayhit = new RaycastHit();
            bool anyHit = false;
            foreach (var c in colliders) {
                if (c.Raycast(ray_touch, out rayhit, float.MaxValue)) {
                    if (anyHit) {
                        if (_rayhit.distance > rayhit.distance) {
                            _rayhit = rayhit;
                        }
                    }
                    else {
                        anyHit = true;
                        _rayhit = rayhit;
                    }
                }
            }
            if (anyHit) {
                IsMouseDown = true;
                ObjectOnHandle = obj;
                ObjectOnHandle.MouseDownHitPoint = _rayhit.point;
                // HitOffset keeps the grabbed point under the cursor: with the object at (0,0,0)
                // and the hit at (1,0,0) the offset is (1,0,0), and later moves subtract it from
                // the new hit.
                ObjectOnHandle.HitOffset = ObjectOnHandle.MouseDownHitPoint - obj.ObjectTransform.position;
                if(do_down)
                {
                    obj.OnMouseDown.Invoke();
                }
            }
        }

        public void LockOneFrame() {
            LockFrame(1);
        }
        /// <summary>
        /// Only raises the counter: with 3 frames pending, LockFrame(1) leaves 3.
        /// </summary>
        public void LockFrame(int count) {
            if (lockFrame < count) {
                lockFrame = count;
            }
        }

        /// <summary>
        /// Setting clamps negatives to 0 but, unlike Active, leaves enabled untouched.
        /// </summary>
        public int DeactiveDepth {
            get { return deactiveDepth; }
            set {
                deactiveDepth = value;
                if (deactiveDepth < 0) {
                    deactiveDepth = 0;
                }
            }
        }

        /// <summary>
        /// Each Deactive needs a matching Active: after two Deactive calls the first Active leaves
        /// depth 1 and the component disabled, the second re-enables it.
        /// </summary>
        public void Active()
        {
            deactiveDepth--;
            if (deactiveDepth <= 0)
            {
                deactiveDepth = 0;
                enabled = true;
            }
        }
        /// <summary>
        /// Drops any grab without invoking OnMouseUp.
        /// </summary>
        public void Deactive()
        {
            IsMouseDown = false;
            ObjectOnHandle = null;
            enabled = false;
            deactiveDepth++;
        }

        void Start() {
            if (TargetCamera == null) {
                TargetCamera = Camera.main;
            }
            
        }

        void Update() {
            if (lockFrame > 0) {
                lockFrame--;
                return;
            }
            if(!enabled) {
                IsMouseDown = false;
                ObjectOnHandle = null;
                return;
            }
            // IsMouseDown is set even when the ray hits nothing, so the release is still tracked
            // and no new grab starts before it.
            if (Input.GetMouseButtonDown(0)) {
                if (!IsMouseDown) {
                    IsMouseDown = true;
                    RaycastHit rayhit;
                    Ray ray_touch = TargetCamera.ScreenPointToRay(Input.mousePosition);
                    if (UseLayerMask ? Physics.Raycast(ray_touch, out rayhit, float.PositiveInfinity, LayerMask) : Physics.Raycast(ray_touch, out rayhit)) {
                        MouseEventObject obj = rayhit.collider.GetComponent<MouseEventObject>();
                        if (obj != null && obj.enabled) {
                            // The press goes to whatever GetMouseDownObject returns; an object
                            // without an ObjectTransform still gets OnMouseDown but is not stored
                            // as the grab, so it is never dragged or sent OnMouseUp.
                            MouseEventObject _obj = obj.GetMouseDownObject();
                            if (_obj != null) {
                                if(_obj.ObjectTransform != null) {
                                    ObjectOnHandle = _obj;
                                    ObjectOnHandle.MouseDownHitPoint = rayhit.point;
                                    ObjectOnHandle.HitOffset = ObjectOnHandle.MouseDownHitPoint - _obj.ObjectTransform.position;
                                }
                                _obj.OnMouseDown.Invoke();
                                this.OnMouseDown.Invoke();
                            }
                        }
                    }
                }
            }
            if (IsMouseDown) {
                // The grab is cleared here, before the drag block below, so the release frame does
                // not move the object.
                if (Input.GetMouseButtonUp(0)) {
                    if (ObjectOnHandle != null) {
                        ObjectOnHandle.OnMouseUp.Invoke();
                        OnMouseUp.Invoke();
                    }
                    ObjectOnHandle = null;
                    IsMouseDown = false;
                }
            }
            if (IsLastMouseDown) {
                if (ObjectOnHandle != null) {
                    if (ObjectOnHandle.EventType != MouseEventObject.MouseEventType.None) {
                        if (ObjectOnHandle.EnableBeforeDrag) {
                            ObjectOnHandle.BeforeDrag.Invoke();
                        }
                        // Each drag frame re-casts the cursor ray, moves the object by EventType,
                        // then invokes OnDrag even when the plane or collider was missed.
                        Ray ray_touch = TargetCamera.ScreenPointToRay(Input.mousePosition);
                        switch (ObjectOnHandle.EventType) {
                            case MouseEventObject.MouseEventType.Drag: {
                                    // Moves in a plane through the press-time hit point facing
                                    // OperationTarget.forward, or the camera's forward without a
                                    // target; a new hit at (3,2,0) with offset (1,0,0) puts the
                                    // object at (2,2,0).
                                    Plane plane = new Plane(ObjectOnHandle.OperationTarget == null ? TargetCamera.transform.forward : ObjectOnHandle.OperationTarget.forward, ObjectOnHandle.MouseDownHitPoint);
                                    float hitDistance;
                                    if (plane.Raycast(ray_touch, out hitDistance)) {
                                        Vector3 _hitPos = ray_touch.GetPoint(hitDistance);
                                        ObjectOnHandle.MouseMoveHitPoint = _hitPos;
                                        ObjectOnHandle.ObjectTransform.position = _hitPos - ObjectOnHandle.HitOffset;
                                    }
                                }
                                break;
                            case MouseEventObject.MouseEventType.RotateShpere: {
                                    if (ObjectOnHandle.OperationTarget == null) {
                                        break;
                                    }
                                    // The centre is shifted by HitOffset so the grabbed point, not
                                    // the pivot, travels on the sphere; the radius is Radius when
                                    // UseRadius is set, otherwise the press-time distance from the
                                    // hit point to that centre.
                                    Vector3 operationPosition = ObjectOnHandle.OperationTarget.position + ObjectOnHandle.HitOffset;
                                    Plane plane = new Plane(ray_touch.direction, operationPosition);
                                    Vector3 planeNormal = plane.normal;
                                    float radius = ObjectOnHandle.UseRadius ? ObjectOnHandle.Radius : Vector3.Distance(ObjectOnHandle.MouseDownHitPoint, operationPosition);
                                    float hitDistance;
                                    if (plane.Raycast(ray_touch, out hitDistance)) {
                                        Vector3 _hitPos = ray_touch.GetPoint(hitDistance);
                                        ObjectOnHandle.MouseMoveHitPoint = _hitPos;
                                        float dist = Vector3.Distance(_hitPos, operationPosition);
                                        // Outside the radius the point is clamped to the circle
                                        // where the plane cuts the sphere; inside, it is lifted
                                        // along the normal times RotateShpereSide by sqrt(r² -
                                        // d²), so r = 5 and d = 3 give a lift of 4, toward the
                                        // camera with the default -1.
                                        if (dist > radius) {

                                            Vector3 dir = (_hitPos - operationPosition).normalized;
                                            ObjectOnHandle.ObjectTransform.position = operationPosition + dir * radius - ObjectOnHandle.HitOffset;
                                        }
                                        else {
                                            float _y = Mathf.Sqrt(radius * radius - dist * dist);
                                            ObjectOnHandle.ObjectTransform.position = _hitPos + ObjectOnHandle.RotateShpereSide * planeNormal * _y - ObjectOnHandle.HitOffset;
                                        }
                                    }
                                }
                                break;
                            case MouseEventObject.MouseEventType.RotateAxis: {
                                    if (ObjectOnHandle.OperationTarget == null) {
                                        break;
                                    }
                                    // The plane faces OperationTarget.forward and the point is
                                    // always pushed onto the circle of that radius, so radius 2
                                    // and a cursor along +x from the centre give centre + (2,0,0)
                                    // before HitOffset is removed.
                                    Vector3 operationPosition = ObjectOnHandle.OperationTarget.position + ObjectOnHandle.HitOffset;
                                    Plane plane = new Plane(ObjectOnHandle.OperationTarget.transform.forward, operationPosition);
                                    float radius = ObjectOnHandle.UseRadius ? ObjectOnHandle.Radius : Vector3.Distance(ObjectOnHandle.MouseDownHitPoint, operationPosition);
                                    float hitDistance;
                                    if (plane.Raycast(ray_touch, out hitDistance)) {
                                        Vector3 _hitPos = ray_touch.GetPoint(hitDistance);
                                        ObjectOnHandle.MouseMoveHitPoint = _hitPos;
                                        Vector3 dir = (_hitPos - operationPosition).normalized;

                                        ObjectOnHandle.ObjectTransform.position = operationPosition + dir * radius - ObjectOnHandle.HitOffset;
                                    }
                                }
                                break;
                            case MouseEventObject.MouseEventType.DragOnCollider: {
                                    // The ray origin is shifted back by HitOffset before hitting
                                    // DragSurface, so the pivot lands on the surface and the hit
                                    // point is used with no further offset.
                                    ray_touch = new Ray(ray_touch.origin - ObjectOnHandle.HitOffset, ray_touch.direction);
                                    RaycastHit rayhit;
                                    if (ObjectOnHandle.DragSurface.Raycast(ray_touch, out rayhit, float.MaxValue)) {
                                        ObjectOnHandle.ObjectTransform.position = rayhit.point;
                                    }
                                }
                                break;
                        }
                        ObjectOnHandle.OnDrag.Invoke();
                    }
                }
            }
            // Stored last so the next Update knows whether the button was held when this one
            // finished.
            IsLastMouseDown = IsMouseDown;
        }
    }
}
