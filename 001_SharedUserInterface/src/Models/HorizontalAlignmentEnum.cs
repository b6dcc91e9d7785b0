/*
 * Horizontal alignment choices; Left is value zero and so the default.
 */
namespace SharedUserInterface.Models
{
    public enum HorizontalAlignmentEnum
    {
        Left,
        Center,
        Right
    }
}
