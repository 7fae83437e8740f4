namespace Utility
{
    /// <summary>
    /// A function that interpolates between start, stop with progress (from [0, 1])
    /// </summary>
    /// <param name="start">The start value</param>
    /// <param name="stop">The stop value</param>
    /// <param name="progress">The progress, [0, 1]</param>
    /// <returns>What state of interpolation you are at currently</returns>
    public delegate float InterpolatorDelegate(float start, float stop, float progress);
}
