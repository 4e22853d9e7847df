namespace Elrivia.Plc
{
    /// <summary>
    /// The orientation of an element
    /// </summary>
    public enum Orientation
    {
        /// <summary>
        /// Used by export to lay an element out along the horizontal or vertical axis.
        /// </summary>
        Horizontal,
        Vertical
       
    }
}
