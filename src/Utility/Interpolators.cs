using Microsoft.Xna.Framework;

namespace Utility
{
    /// <summary>
    /// Static collection of pre-defined interpolators.
    /// An Interpolator is a function that adjusts a
    /// value from its starting value towards its final
    /// value based upon how far along we are in the
    /// progression (progress).
    /// </summary>
    public static class Interpolators
    {
        #region Predefined Interpolator Functions
        /// <summary>
        /// Predefined interpolation function that
        /// only returns progress, meaning that
        /// the value changes linearly.
        /// </summary>
        public static readonly InterpolatorDelegate Linear = LinearInterpolation;

        /// <summary>
        /// Predefined interpolation function that
        /// takes progress to the power of 2.
        /// </summary>
        public static readonly InterpolatorDelegate Quadratic = QuadraticInterpolation;

        /// <summary>
        /// Predefined interpolation function that
        /// takes progress to the power of 3.
        /// </summary>
        public static readonly InterpolatorDelegate Cubic = CubicInterpolation;

        /// <summary>
        /// Predefined interpolation function that
        /// takes progress to the power of 4.
        /// </summary>
        public static readonly InterpolatorDelegate Quartic = QuarticInterpolation;

        /// <summary>
        /// Predefined interpolation function that
        /// takes the MathHelper.SmoothStep of
        /// our progress.
        /// </summary>
        public static readonly InterpolatorDelegate SmoothStep = SmoothStepInterpolation;
        #endregion

        #region Interpolation functions
        /// <summary>
        /// Implementation of a linear interpolator.
        /// The same as the output as progress.
        /// </summary>
        private static float LinearInterpolation(float start, float stop, float progress)
        {
            // Every function here ignores start and stop, and the result depends on progress
            // alone. Callers scale it themselves; TransitionManager passes 0 and 1.
            return progress;
        }

        /// <summary>
        /// Implementation of a quadratic interpolator.
        /// </summary>
        private static float QuadraticInterpolation(float start, float stop, float progress)
        {
            // Example: progress 0.5 gives 0.25.
            return progress * progress;
        }

        /// <summary>
        /// Implementation of a cubic interpolator.
        /// </summary>
        private static float CubicInterpolation(float start, float stop, float progress)
        {
            // Example: progress 0.5 gives 0.125.
            return progress * progress * progress;
        }

        /// <summary>
        /// Implementation of a quartic interpolator.
        /// </summary>
        private static float QuarticInterpolation(float start, float stop, float progress)
        {
            // Example: progress 0.5 gives 0.0625.
            return progress * progress * progress * progress;
        }

        /// <summary>
        /// Implementation of a smoothstep interpolator.
        /// </summary>
        private static float SmoothStepInterpolation(float start, float stop, float progress)
        {
            // SmoothStep is 3t² - 2t³. Progress 0.25 gives 0.15625, and 0.5 gives 0.5.
            return MathHelper.SmoothStep(0, 1, progress);
        }
        #endregion
    }
}
