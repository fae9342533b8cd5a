// Stand-in for Unity's UnityEngine.Camera (the engine is not rebuilt): a perspective camera at its
// transform, with the host's screen size; no rendering.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        const float NearClipPlane = 0.3f;

        public float fieldOfView { get; set; } = 60f;

        public int pixelWidth
        {
            get { return Player.ScreenWidth; }
        }

        public int pixelHeight
        {
            get { return Player.ScreenHeight; }
        }

        // The first enabled camera on an active object.
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.all)
                {
                    Camera camera = go.GetComponent<Camera>();
                    if (camera != null && camera.enabled && go.activeInHierarchy)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        // As Unity's: the ray from the camera through the screen point, starting on the near clip plane.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float height = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)pixelWidth / pixelHeight;
            Vector3 local = new Vector3((2f * position.x / pixelWidth - 1f) * height * aspect, (2f * position.y / pixelHeight - 1f) * height, 1f);
            Quaternion worldRotation = transform.rotation;
            return new Ray(transform.position + worldRotation * (local * NearClipPlane), (worldRotation * local).normalized);
        }
    }
}
