/*
 * Lists the states of a screen, including its on and off transitions.
 */
namespace HalloweenGame
{
    public enum ScreenState
    {
        Waiting,
        TransitionOn,
        Active,
        TransitionOff,
        Hidden
    };
}
