// Stand-in for the Unity engine's Camera: projection maths only (perspective and orthographic over the
// 1080 x 1920 screen); nothing is drawn.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public bool orthographic { get; set; }
        public RenderTexture targetTexture { get; set; }

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.AllSceneObjects())
                    if (go.activeInHierarchy && go.tag == "MainCamera")
                    {
                        var c = go.GetComponent<Camera>();
                        if (c != null && c.enabled) return c;
                    }
                return null;
            }
        }

        float Aspect { get { return (float)Screen.width / Screen.height; } }
        float HalfHeight(float depth) { return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * depth; }
        // A screen point (x, y in pixels, z the distance in front of the camera) in the camera's own space.
        Vector3 ToView(Vector3 screen)
        {
            float h = HalfHeight(screen.z);
            return new Vector3((screen.x / Screen.width * 2 - 1) * h * Aspect, (screen.y / Screen.height * 2 - 1) * h, screen.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + transform.rotation * ToView(position);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(v.z);
            return new Vector3((v.x / (h * Aspect) + 1) / 2 * Screen.width, (v.y / h + 1) / 2 * Screen.height, v.z);
        }
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var near = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            var dir = orthographic ? transform.forward : near - transform.position;
            return new Ray(near, dir);
        }
        public void ResetAspect() { }
        /// <summary>
        /// Render draws nothing in this stub, unlike Unity, where it renders the camera's view at
        /// once, and ResetAspect changes nothing.
        /// </summary>
        public void Render() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        /// <summary>
        /// The depth argument is ignored in this stub, unlike Unity, where it sets the bit count of
        /// the depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }
}
