/*
 * Holds a window's width and height as whole numbers.
 */
namespace SharedUserInterface.Models
{
	public class WindowDimension
	{
		public int Width { get; set; }
		public int Height { get; set; }
	}
}
