/*
 * A plain holder for a rectangle's integer position and size.
 */
namespace Bluetooth
{
	public class ScreenBounds
	{
		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
	}
}
