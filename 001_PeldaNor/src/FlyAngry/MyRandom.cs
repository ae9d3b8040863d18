using UnityEngine;

namespace FlyAngry
{
	/// <summary>
	/// This class wraps the Random class to keep its own seeded state apart from the global one
	/// </summary>
	public class MyRandom
	{
		public Random.State State;

		/// <summary>
		/// Seeds the global generator, captures that state, then restores the caller's state.
		/// </summary>
		public MyRandom(int seed)
		{
			var oldState = Random.state;
			Random.InitState(seed);

			PushState();
			Random.state = oldState;
		}

		/// <summary>
		/// Each call continues from the state saved after the previous call, so equal seeds give
		/// equal sequences.
		/// </summary>
		public float Range(float x, float y)
		{
			var oldState = Random.state;
			PopState();
			var val = Random.Range(x, y);
			PushState();
			Random.state = oldState;
			return val;
		}

		public int Range(int x, int y)
		{
			var oldState = Random.state;
			PopState();
			var val = Random.Range(x, y);
			PushState();
			Random.state = oldState;
			return val;
		}

		private void PushState()
		{
			State = Random.state;
		}

		private void PopState()
		{
			Random.state = State;
		}
	}
}
