/*
 * Release and ReleaseAll raise OnAllReleased outside the lock, and only when they take the count
 * from above zero to zero; releasing at zero does nothing.
 */
using System;

namespace EvdaFen
{
	/// <summary>Counts the holders of a shared resource and tells when the last one lets go.</summary>
	public class ReferenceCounter
	{
		private readonly object sync = new object();
		private int count;

		public ReferenceCounter(string identifier)
		{
			Identifier = identifier;
		}

		public event Action<ReferenceCounter> OnAllReleased;

		public string Identifier { get; private set; }

		public void Retain()
		{
			lock (sync)
				count++;
		}

		public void Release()
		{
			lock (sync)
			{
				if (count == 0)
					return;
				count--;
				// The event fires only on the release that reaches zero; for example, two Retain
				// calls need two Release calls.
				if (count > 0)
					return;
			}
			RaiseAllReleased();
		}

		public void ReleaseAll()
		{
			lock (sync)
			{
				if (count == 0)
					return;
				count = 0;
			}
			RaiseAllReleased();
		}

		private void RaiseAllReleased()
		{
			// Copying the delegate first keeps the null check and the call on the same handler
			// list.
			var handler = OnAllReleased;
			if (handler != null)
				handler(this);
		}
	}
}
