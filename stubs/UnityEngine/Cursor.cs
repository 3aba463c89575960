// Stand-in for Unity's Cursor: there is no pointer to draw, so it only keeps the chosen texture.
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }

    public static class Cursor
    {
        public static Texture2D texture { get; private set; }

        public static void SetCursor(Texture2D cursorTexture, Vector2 hotspot, CursorMode cursorMode)
        {
            texture = cursorTexture;
        }
    }
}
