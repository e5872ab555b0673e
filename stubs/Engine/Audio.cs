// Stand-in for the game's engine, which is not available: sound sources that play for a moment
// and are listed on the screen; there is no audio output.
using System.Collections.Generic;
using System.Linq;

namespace Engine.Audio
{
	public class CSource
	{
		private static readonly TTime mDuration = TTime.FromMilliseconds( 400 );
		private TTime mPlayTime;

		public string Name { get; private set; }
		public bool IsStopped { get; private set; }
		public TTime StoppedTime { get; private set; }

		public CSource( string name )
		{
			Name = name;
			IsStopped = true;
			StoppedTime = TTime.FromMilliseconds( 60000 );
		}

		public void Play()
		{
			IsStopped = false;
			mPlayTime = new TTime();
			API.SoundPlayer.PlaySound( Name );
		}

		public void Play3D( TVector3 position )
		{
			Play();
		}

		public void Stop()
		{
			IsStopped = true;
			StoppedTime = new TTime();
		}

		public void Update( TTime elapsed )
		{
			if ( IsStopped )
			{
				StoppedTime = StoppedTime + elapsed;
			}
			else
			{
				mPlayTime = mPlayTime + elapsed;
				if ( mPlayTime >= mDuration ) Stop();
			}
		}
	}
}

namespace Engine.Audio.API
{
	public class SoundPlayer
	{
		private static List<string> mPlayed = new List<string>();

		public static void PlaySound( string cueName )
		{
			mPlayed.Add( cueName );
		}

		/// <summary>
		/// The sounds played since the last call.
		/// </summary>
		public static string TakePlayed()
		{
			string played = string.Join( ", ", mPlayed.Distinct().Select( n => n + " x" + mPlayed.Count( p => p == n ) ) );
			mPlayed.Clear();
			return played;
		}
	}
}
