// Stand-in for the game's engine, which is not available: four controllers fed by typed pad lines,
// controller 1 the one signed-in gamer whose profile lives in memory for the run.
using System;
using System.Collections.Generic;

namespace Engine.Input
{
	public enum EControllerId
	{
		ControllerId1,
		ControllerId2,
		ControllerId3,
		ControllerId4
	}

	public enum EButton
	{
		A, B, X, Y, Start, Back, Up, Down, Left, Right
	}

	/// <summary>
	/// The pad button behind a layer's input callback.
	/// </summary>
	public struct TAction
	{
		public EButton Button;

		public TAction( EButton button ) { Button = button; }
	}

	public interface IController
	{
		bool CanPurchase { get; }
		Microsoft.Xna.Framework.PlayerIndex PlayerIndex { get; }
		TVector2 LeftStick { get; }
		TVector2 RightStick { get; }
		float RightTrigger { get; }
		float RightMotorVibrationAmount { set; }
		TTime RightMotorVibrationTimer { set; }
		float LeftMotorVibrationAmount { set; }
		TTime LeftMotorVibrationTimer { set; }
		bool IsPressed( EButton button );
	}

	public class CController : IController
	{
		private HashSet<EButton> mPressed = new HashSet<EButton>();
		private TTime mLeftMotorTimer, mRightMotorTimer;

		public CController( int index )
		{
			PlayerIndex = (Microsoft.Xna.Framework.PlayerIndex) index;
			CanPurchase = true;
		}

		public bool CanPurchase { get; set; }
		public Microsoft.Xna.Framework.PlayerIndex PlayerIndex { get; private set; }
		public TVector2 LeftStick { get; set; }
		public TVector2 RightStick { get; set; }
		public float RightTrigger { get; set; }
		public float LeftMotorVibrationAmount { get; set; }
		public float RightMotorVibrationAmount { get; set; }
		public TTime LeftMotorVibrationTimer { set { mLeftMotorTimer = value; } }
		public TTime RightMotorVibrationTimer { set { mRightMotorTimer = value; } }

		public bool IsPressed( EButton button ) { return mPressed.Contains( button ); }

		public void Press( EButton button ) { mPressed.Add( button ); }

		/// <summary>
		/// Ends a frame: presses are gone, the motors run down their timers.
		/// </summary>
		internal void EndFrame( TTime elapsed )
		{
			mPressed.Clear();
			mLeftMotorTimer = TTime.FromMilliseconds( Math.Max( 0, mLeftMotorTimer.Milliseconds - elapsed.Milliseconds ) );
			mRightMotorTimer = TTime.FromMilliseconds( Math.Max( 0, mRightMotorTimer.Milliseconds - elapsed.Milliseconds ) );
			if ( mLeftMotorTimer.Milliseconds == 0 ) LeftMotorVibrationAmount = 0;
			if ( mRightMotorTimer.Milliseconds == 0 ) RightMotorVibrationAmount = 0;
		}
	}
}

namespace Engine.Input.API
{
	public class ControllerManager
	{
		private static CController[] mControllers;
		private static Games.CCommonProfileData mProfile;
		private static string mProfileClass;

		internal static void Reset( string profileClass )
		{
			mControllers = new CController[] { new CController( 0 ), new CController( 1 ), new CController( 2 ), new CController( 3 ) };
			mProfileClass = profileClass;
			mProfile = null;
		}

		public static IController GetController( EControllerId id )
		{
			return mControllers[(int) id];
		}

		/// <summary>
		/// Only controller 1 has a signed-in gamer.
		/// </summary>
		public static IController GetActiveController( EControllerId id )
		{
			return id == EControllerId.ControllerId1 ? mControllers[0] : null;
		}

		public static bool IsActive( EControllerId id ) { return id == EControllerId.ControllerId1; }

		/// <summary>
		/// Controller 1's profile, created once as the data file's profile class; other controllers
		/// have none.
		/// </summary>
		public static T GetProfileData<T>( EControllerId id ) where T : Games.CCommonProfileData
		{
			if ( id != EControllerId.ControllerId1 ) return null;
			if ( mProfile == null ) mProfile = (Games.CCommonProfileData) CReflectionHelper.CreateInstance( mProfileClass );
			return mProfile as T;
		}

		internal static void EndFrame( TTime elapsed )
		{
			foreach ( CController controller in mControllers ) controller.EndFrame( elapsed );
		}
	}
}
