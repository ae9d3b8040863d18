/*
 * Records the best star result for one surprise; only the ID and the stars are serialized fields.
 */
using System;
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
	[Serializable]
	public class SurpriseProgress
	{
		#region fields

		[SerializeField]
		private int _UnlockedStars;

		[SerializeField]
		private int _ID;

		public int ID
		{
			get { return _ID; }
			private set { _ID = value; }
		}

		public int UnlockedStars
		{
			get { return _UnlockedStars; }
			private set { _UnlockedStars = value; }
		}

		public int LastUnlock { get; set; }

		#endregion

		public SurpriseProgress(int id)
		{
			_ID = id;
			_UnlockedStars = 0;
		}

		/// <summary>
		/// Clamps the request to 0–3 and keeps only an improvement, returning the gain. Example:
		/// with 1 stored, a request of 5 is clamped to 3, returns 2 and stores 3. A later request
		/// of 2 returns 0.
		/// </summary>
		public int UnlockStars(int nStars)
		{
			nStars = Mathf.Clamp(nStars, 0, 3);
			if (nStars <= _UnlockedStars)
			{
				return 0;
			}

			var toRet = nStars - _UnlockedStars;
			_UnlockedStars = nStars;
			return toRet;
		}
	}
}
