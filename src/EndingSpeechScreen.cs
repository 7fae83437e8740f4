namespace HalloweenGame
{
	/// <summary>
	/// Bluebones' last lines once the coin is found; the credits follow
	/// </summary>
	public class EndingSpeechScreen : SpeechScreen
	{
		public EndingSpeechScreen()
			: base(new string[] {
				"The cursed coin! The curse is broken!",
				"Flesh and bones again. Now, where did I put me hat?" })
		{
		}

		/// <summary>
		/// The credits screen is added before the base class runs its own closing steps.
		/// </summary>
		protected override void Close()
		{
			// The credits replace the level
			ScreenManager.AddScreen(new CreditsScreen());
			base.Close();
		}
	}
}
