// Stand-in for the game's engine, which is not available: state machines, the entity registry and
// the animation event delegate.
using System.Collections.Generic;

namespace Engine.Logic
{
	public delegate void TStateEnter();
	public delegate int TStateLoop( TTime elapsed );
	public delegate void TStateLeave();

	public struct TState
	{
		public int Id;
		public TStateEnter Enter;
		public TStateLoop Loop;
		public TStateLeave Leave;

		public TState( int id, TStateEnter enter, TStateLoop loop, TStateLeave leave )
		{
			Id = id;
			Enter = enter;
			Loop = loop;
			Leave = leave;
		}
	}

	/// <summary>
	/// Runs the current state's loop each update; a loop that returns another id changes state.
	/// A state that was never added can still be current, it just has no callbacks.
	/// </summary>
	public class CStateMachine
	{
		private Dictionary<int, TState> mStates = new Dictionary<int, TState>();
		private bool mUpdating;

		public int CurrentStateId { get; private set; }
		public TTime CurrentStateLoopTime { get; private set; }

		public CStateMachine()
		{
			CurrentStateId = -1;
		}

		public void AddState( TState state )
		{
			mStates[state.Id] = state;
		}

		public void Begin( int id )
		{
			End();
			ChangeState( id );
		}

		public void End()
		{
			TState state;
			int current = CurrentStateId;
			CurrentStateId = -1;
			if ( mStates.TryGetValue( current, out state ) && state.Leave != null ) state.Leave();
		}

		public void ChangeState( int id )
		{
			if ( id == CurrentStateId ) return;
			End();
			TState state;
			CurrentStateId = id;
			CurrentStateLoopTime = new TTime();
			if ( mStates.TryGetValue( id, out state ) && state.Enter != null ) state.Enter();
		}

		/// <summary>
		/// A loop that updates its owner again does not run the machine a second time.
		/// </summary>
		public void Update( TTime elapsed )
		{
			TState state;
			if ( CurrentStateId < 0 || mUpdating ) return;
			CurrentStateLoopTime = CurrentStateLoopTime + elapsed;
			if ( mStates.TryGetValue( CurrentStateId, out state ) && state.Loop != null )
			{
				mUpdating = true;
				int next = state.Loop( elapsed );
				mUpdating = false;
				if ( next != CurrentStateId ) ChangeState( next );
			}
		}
	}
}

namespace Engine.Logic.API
{
	/// <summary>
	/// The entities of the running game, by id.
	/// </summary>
	public static class World
	{
		private static Dictionary<int, object> mEntities = new Dictionary<int, object>();
		private static int mNextId = 1;

		internal static void Reset()
		{
			mEntities.Clear();
			mNextId = 1;
		}

		public static int NewId()
		{
			return mNextId++;
		}

		public static void Set( int id, object entity )
		{
			mEntities[id] = entity;
		}

		public static void Unregister( int id )
		{
			mEntities.Remove( id );
		}

		public static T GetEntityAs<T>( int entityId ) where T : class
		{
			object entity;
			return mEntities.TryGetValue( entityId, out entity ) ? entity as T : null;
		}
	}
}

namespace Engine.Animation
{
	public delegate void AnimationEventHandler( int eventIndex, int eventsCount );
}
