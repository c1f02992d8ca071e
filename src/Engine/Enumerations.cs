namespace Cavemen.Engine
{
    #region AnimationMode

    /// <summary>
    /// Describes how the animation behaves when it reaches its end.
    /// </summary>
    public enum AnimationMode
    {
        /// <summary>
        /// Once, Loop and Bounce set what happens when the timeline end is reached.
        /// </summary>
        Once,
        Loop,
        Bounce
    }

    #endregion

    #region AnimationDirection

    /// <summary>
    /// Describes which direction on the timeline the animation is heading.
    /// </summary>
    public enum AnimationDirection
    {
        Forward,
        Backward
    }

    #endregion
}
