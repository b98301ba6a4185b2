// Stand-in for the Unity engine's rendering side (Screen, Camera, frustum tests, textures,
// materials, renderers, colliders), for local runs and tests. Nothing is drawn; the geometry is
// computed with the engine's formulas and textures read their size from their image bytes.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;

        internal static void Reset()
        {
            width = 1080;
            height = 1920;
        }
    }

    /// <summary>
    /// A perspective camera looking along its transform's +Z axis, with a vertical field of
    /// view; screen coordinates run from (0, 0) bottom-left to (Screen.width, Screen.height).
    /// </summary>
    public sealed class Camera : Behaviour
    {
        private float? fixed_aspect;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        /// <summary>Width over height: the screen's unless set.</summary>
        public float aspect
        {
            get { return fixed_aspect ?? (Screen.height == 0 ? 1f : (float)Screen.width / Screen.height); }
            set { fixed_aspect = value; }
        }

        internal float TanHalfVertical { get { return (float)Math.Tan(fieldOfView * 0.5 * Mathf.Deg2Rad); } }

        /// <summary>Screen x and y in pixels; z is the distance in front of the camera in world units.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan_v = TanHalfVertical;
            float tan_h = tan_v * aspect;
            float x_ndc = local.x / (local.z * tan_h);
            float y_ndc = local.y / (local.z * tan_v);
            return new Vector3((x_ndc + 1f) * 0.5f * Screen.width, (y_ndc + 1f) * 0.5f * Screen.height, local.z);
        }

        /// <summary>The ray from the near plane through a screen point.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan_v = TanHalfVertical;
            float tan_h = tan_v * aspect;
            float x_ndc = pos.x / Screen.width * 2f - 1f;
            float y_ndc = pos.y / Screen.height * 2f - 1f;
            Vector3 direction = transform.rotation * new Vector3(x_ndc * tan_h, y_ndc * tan_v, 1f);
            return new Ray(transform.position + direction * nearClipPlane, direction);
        }
    }

    public static class GeometryUtility
    {
        /// <summary>
        /// The camera's six frustum planes (left, right, bottom, top, near, far), each with its
        /// normal pointing into the frustum.
        /// </summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Quaternion rotation = camera.transform.rotation;
            Vector3 position = camera.transform.position;
            Vector3 forward = rotation * Vector3.forward;
            float tan_v = camera.TanHalfVertical;
            float tan_h = tan_v * camera.aspect;
            return new[]
            {
                new Plane(rotation * new Vector3(1f, 0f, tan_h), position),
                new Plane(rotation * new Vector3(-1f, 0f, tan_h), position),
                new Plane(rotation * new Vector3(0f, 1f, tan_v), position),
                new Plane(rotation * new Vector3(0f, -1f, tan_v), position),
                new Plane(forward, position + forward * camera.nearClipPlane),
                new Plane(-forward, position + forward * camera.farClipPlane),
            };
        }

        /// <summary>False when the box lies wholly outside one of the planes.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 center = bounds.center, extents = bounds.extents;
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal;
                float reach = extents.x * Math.Abs(n.x) + extents.y * Math.Abs(n.y) + extents.z * Math.Abs(n.z);
                if (plane.GetDistanceToPoint(center) + reach < 0f) return false;
            }
            return true;
        }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>
    /// A texture of width x height pixels. LoadImage takes the size from the PNG or JPEG header;
    /// SetPixel and GetPixel work on a pixel buffer.
    /// </summary>
    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        public bool LoadImage(byte[] data)
        {
            if (data == null) return false;
            int w, h;
            if (ReadPngSize(data, out w, out h))
                format = TextureFormat.RGBA32;
            else if (ReadJpegSize(data, out w, out h))
                format = TextureFormat.RGB24;
            else
                return false;
            width = w;
            height = h;
            pixels = null;
            return true;
        }

        public Color GetPixel(int x, int y)
        {
            if (pixels == null || width <= 0 || height <= 0) return Color.white;
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            if (pixels == null) pixels = Enumerable.Repeat(Color.white, width * height).ToArray();
            pixels[y * width + x] = color;
        }

        public void Apply() { }

        internal override Object CloneAsset()
        {
            Texture2D copy = (Texture2D)base.CloneAsset();
            copy.pixels = (Color[])pixels?.Clone();
            return copy;
        }

        // PNG: 8-byte signature, then the IHDR chunk with big-endian width and height.
        private static bool ReadPngSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return width > 0 && height > 0;
        }

        // JPEG: walk the segments after the SOI marker up to a start-of-frame segment.
        private static bool ReadJpegSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return false;
            int i = 2;
            while (i + 3 < data.Length)
            {
                if (data[i] != 0xFF) return false;
                byte marker = data[i + 1];
                if (marker == 0xFF) { i++; continue; }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                int length = (data[i + 2] << 8) | data[i + 3];
                bool start_of_frame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (start_of_frame)
                {
                    if (i + 8 >= data.Length) return false;
                    height = (data[i + 5] << 8) | data[i + 6];
                    width = (data[i + 7] << 8) | data[i + 8];
                    return width > 0 && height > 0;
                }
                if (marker == 0xD9 || marker == 0xDA) return false;
                i += 2 + length;
            }
            return false;
        }
    }

    public class Material : Object
    {
        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
        }

        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        private Material shared;
        private bool owns_material;

        public Material sharedMaterial
        {
            get { return shared; }
            set { shared = value; owns_material = false; }
        }

        /// <summary>This renderer's own material: the first read copies a shared one, as the engine does.</summary>
        public Material material
        {
            get
            {
                if (shared != null && !owns_material)
                {
                    shared = new Material(shared) { name = shared.name + " (Instance)" };
                    owns_material = true;
                }
                return shared;
            }
            set { shared = value; owns_material = false; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        /// <summary>The world-space box around the collider.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 half = size * 0.5f;
                Bounds box = new Bounds(transform.TransformPoint(center - half), Vector3.zero);
                for (int corner = 1; corner < 8; corner++)
                {
                    Vector3 local = center + new Vector3(
                        (corner & 1) == 0 ? -half.x : half.x,
                        (corner & 2) == 0 ? -half.y : half.y,
                        (corner & 4) == 0 ? -half.z : half.z);
                    box.Encapsulate(transform.TransformPoint(local));
                }
                return box;
            }
        }
    }
}
