// Stand-in for UnityEngine.Cursor: holds the cursor image last set.
namespace UnityEngine
{
	public enum CursorMode { Auto = 0 }

	public static partial class Cursor
	{
		static Texture2D s_Texture;
		static Vector2 s_Hotspot;

		/// <summary>The image the pointer shows from now on; null is the system cursor.</summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			s_Texture = texture;
			s_Hotspot = hotspot;
		}
	}
}
