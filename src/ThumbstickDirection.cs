namespace HalloweenGame
{
    /// <summary>
    /// Which thumbstick on a 360 controller
    /// </summary>
    public enum Thumbstick
    {
        Left,
        Right
    }

    /// <summary>
    /// A direction on a 360 controller thumbstick
    /// </summary>
    public enum ThumbstickDirection
    {
        /// <summary>
        /// Unlike Direction, these are sequential values, not flags, so they cannot be combined.
        /// </summary>
        Up,
        Down,
        Left,
        Right
    }
}
