// A stand-in for the engine's rendering types. Nothing is drawn: textures keep their
// pixels, sprites and renderers keep their settings, and the camera does the projection.
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum SpriteTileMode { Continuous, Adaptive }
    public enum CameraClearFlags { Skybox, SolidColor, Depth, Nothing }
    public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private readonly Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        /// <summary>
        /// This stub uses the coordinates directly as an array index, so a point past the edge
        /// throws or lands on another row. Unity clamps or repeats such a point according to
        /// wrapMode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        public void SetPixels32(Color32[] colors) => colors.CopyTo(pixels, 0);

        public Color32 GetPixel32(int x, int y) => pixels[y * width + x];

        /// <summary>Nothing to upload: the pixels are already where a reader finds them.</summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// This stub keeps the pivot exactly as it is passed in. Unity's Create takes a pivot
        /// normalised to the rect, and its pivot property reports that point in pixels.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public int sortingOrder { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public SpriteTileMode tileMode { get; set; }
        public Vector2 size { get; set; }
        public bool flipX { get; set; }
    }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float aspect => Screen.width / (float)Screen.height;
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public TransparencySortMode transparencySortMode { get; set; }
        public Vector3 transparencySortAxis { get; set; }

        /// <summary>The first active camera tagged "MainCamera".</summary>
        public static Camera main => Engine.Objects
            .Where(o => o.activeInHierarchy && o.tag == "MainCamera")
            .Select(o => o.GetComponent<Camera>())
            .FirstOrDefault(c => c != null);

        /// <summary>Orthographic: pixels from the bottom-left of the screen.</summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 eye = transform.position;
            float pixelsPerUnit = Screen.height / (2f * orthographicSize);
            return new Vector3(Screen.width / 2f + (world.x - eye.x) * pixelsPerUnit,
                               Screen.height / 2f + (world.y - eye.y) * pixelsPerUnit,
                               world.z - eye.z);
        }
    }
}
