namespace HalloweenGame.Actors
{
    /// <summary>
    /// An actor that can be interacted with
    /// </summary>
    public interface IInteractable
    {
        /// <summary>
        /// Does what the interactive object does
        /// </summary>
        void Interact ();
    }
    /// <summary>
    /// A switch that can be turned on and off
    /// </summary>
    public interface ISwitch
    {
        /// <summary>
        /// Whether or not the switch is on
        /// </summary>
        bool On { get; set; }
    }
    /// <summary>
    /// A switchable object that an ISwitch can fire a valid switch event on
    /// </summary>
    public interface ISwitchable
    {
        /// <summary>
        /// Fires a valid switch event using the provided ISwitch
        /// </summary>
        /// <param name="s">The switch firing the event</param>
        void FireSwitchEvent(ISwitch s);
    }
}
