namespace Cavemen.Engine
{
    #region BoundingBoxSide

    /// <summary>
    /// Used to specify which side of a <see cref="BoundingBox"/> is being collided with.
    /// </summary>
    public enum BoundingBoxSide
    {
        /// <summary>
        /// Values are bit flags, so sides combine with bitwise OR and can be tested with AND.
        /// </summary>
        None = 0,
        HorizontalMin = 1,
        HorizontalMax = 2,
        VerticalMin = 4,
        VerticalMax = 8,
        /// <summary>
        /// Horizontal is HorizontalMin | HorizontalMax (1 | 2 = 3); Vertical is 4 | 8 = 12.
        /// </summary>
        Horizontal = 3,
        Vertical = 12
    }

    #endregion
}
