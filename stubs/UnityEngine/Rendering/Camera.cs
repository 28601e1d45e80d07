// Stand-in for the Unity engine: UnityEngine.Camera (plain: draws nothing; real projection math; render callbacks each frame).
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.StandIn;

// Each frame it raises the render callbacks for every enabled camera, as a render would.
namespace UnityEngine
{
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static event CameraCallback onPostRender;

        static readonly List<Camera> all = new List<Camera>();
        public Camera() { all.Add(this); }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public CameraType cameraType { get; set; } = CameraType.Game;
        public RenderTexture targetTexture { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        // Enabled cameras on active objects, in the order they were made.
        static List<Camera> Live()
        {
            all.RemoveAll(c => c.destroyed);
            return all.FindAll(c => c.gameObject != null && c.isActiveAndEnabled);
        }
        public static Camera main => Live().Find(c => c.CompareTag("MainCamera"));
        public static Camera[] allCameras => Live().ToArray();
        public static int allCamerasCount => Live().Count;

        // Camera space: x right, y up, z along the view; the transform's scale plays no part.
        Vector3 ToCamera(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
        Vector3 ToWorld(Vector3 local) => transform.position + transform.rotation * local;
        // Half the view's height and width at distance z from the camera.
        Vector2 HalfExtent(float z)
        {
            float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        // Screen pixels from the bottom left; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = ToCamera(position);
            Vector2 half = HalfExtent(c.z);
            return new Vector3((c.x / half.x + 1f) * 0.5f * pixelWidth, (c.y / half.y + 1f) * 0.5f * pixelHeight, c.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtent(position.z);
            return ToWorld(new Vector3((position.x / pixelWidth * 2f - 1f) * half.x, (position.y / pixelHeight * 2f - 1f) * half.y, position.z));
        }
        // From the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }

        // The end of each frame: every enabled camera on an active object, by depth, "renders": the pipeline's
        // end-of-camera callback and then onPostRender. Web requests sent before this frame finish here too.
        internal static void RenderAll()
        {
            List<Camera> cameras = Live();
            var order = new List<(Camera cam, int index)>();
            for (int i = 0; i < cameras.Count; i++) order.Add((cameras[i], i));
            order.Sort((a, b) => a.cam.depth != b.cam.depth ? a.cam.depth.CompareTo(b.cam.depth) : a.index.CompareTo(b.index));
            foreach ((Camera cam, int _) in order)
            {
                if (!cam.isActiveAndEnabled) continue;
                RenderPipelineManager.RaiseEndCamera(cam);
                if (onPostRender != null)
                    foreach (CameraCallback handler in onPostRender.GetInvocationList()) Messages.Guard(() => handler(cam));
            }
            UnityWebRequest.FinishPending();
        }

        internal static void Reset()
        {
            onPostRender = null;
            RenderPipelineManager.Reset();
            UnityWebRequest.Reset();
        }
    }
}
