using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace HalloweenGame
{
	/// <summary>
	/// Plays the sounds and the music, each loaded under a name
	/// </summary>
	public class AudioManager
	{
		const float HIGH_VOLUME = 1.0f;

		Dictionary<string, Song> songs = new Dictionary<string, Song>();
		Dictionary<string, SoundEffect> sounds = new Dictionary<string, SoundEffect>();

		// the songs that play one after another, round and round
		List<string> playlist = new List<string>();
		int currentSong = -1;

		// the songs that take over once the song that plays now has faded out
		List<string> nextPlaylist;
		float fadeSeconds;

		// true to start each new song at the high volume, rather than fading it in
		public bool ResetHighVolumeOnSongChange { get; set; }

		public void LoadSong(string name, string assetName, ContentManager content)
		{
			songs[name] = content.Load<Song>(assetName);
		}

		public void LoadSound(string name, string assetName, ContentManager content)
		{
			sounds[name] = content.Load<SoundEffect>(assetName);
		}

		/// <summary>
		/// Only queues the list. Update swaps it in once the song playing now has faded to silence.
		/// </summary>
		public void PlaySongs(List<string> names, float seconds)
		{
			nextPlaylist = names;
			fadeSeconds = seconds;
		}

		public void PlaySound(string name)
		{
			PlaySound(name, 1.0f);
		}

		public void PlaySound(string name, float volume)
		{
			// Throws if the name was never loaded.
			sounds[name].Play(volume, 0.0f, 0.0f);
		}

		public void Update(float deltaSeconds)
		{
			// Volume change per update, so a full fade spans fadeSeconds. For example, 2 s at 1/60
			// s per update gives about 0.0083. Zero or less jumps the whole range in one step.
			float fadeStep = fadeSeconds > 0 ? HIGH_VOLUME * deltaSeconds / fadeSeconds : HIGH_VOLUME;

			if (nextPlaylist != null)
			{
				// fade out the song that plays now first
				if (MediaPlayer.State == MediaState.Playing && MediaPlayer.Volume > 0)
				{
					MediaPlayer.Volume = Math.Max(0, MediaPlayer.Volume - fadeStep);
					if (MediaPlayer.Volume > 0)
						return;
				}

				MediaPlayer.Stop();
				playlist = nextPlaylist;
				nextPlaylist = null;
				// Set to -1 so the first increment below selects index 0.
				currentSong = -1;
				if (ResetHighVolumeOnSongChange)
					MediaPlayer.Volume = HIGH_VOLUME;
			}
			else
			{
				// fade the new song in
				MediaPlayer.Volume = Math.Min(HIGH_VOLUME, MediaPlayer.Volume + fadeStep);
			}

			// start the next song once one has ended
			if (playlist.Count > 0 && MediaPlayer.State == MediaState.Stopped)
			{
				currentSong = (currentSong + 1) % playlist.Count;
				MediaPlayer.Play(songs[playlist[currentSong]]);
			}
		}
	}
}
