// Stand-in for Unity's Camera, ParticleSystem, Sprite and RectTransform (plain holders; nothing drawn); see README.md.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        // The first enabled camera on an active object tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        // A ray from the camera through the screen point (pixels, origin bottom left), by the field of view.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (position.x / Screen.width * 2f - 1f) * tan * Screen.width / Screen.height;
            float y = (position.y / Screen.height * 2f - 1f) * tan;
            Vector3 dir = transform.forward + transform.right * x + transform.up * y;
            return new Ray(transform.position, dir.normalized);
        }
    }

    public class ParticleSystem : Component
    {
        private bool m_Playing;
        private SkinnedMeshRenderer m_ShapeMesh;

        public bool isPlaying { get { return m_Playing; } }

        public ShapeModule shape { get { return new ShapeModule(this); } }

        // Like Unity, Play and Stop also act on the particle systems below this one.
        public void Play()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
            {
                p.m_Playing = true;
            }
        }

        public void Stop()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
            {
                p.m_Playing = false;
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system)
            {
                m_System = system;
            }

            public SkinnedMeshRenderer skinnedMeshRenderer
            {
                get { return m_System.m_ShapeMesh; }
                set { m_System.m_ShapeMesh = value; }
            }
        }
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class RectTransform : Transform
    {
    }
}
