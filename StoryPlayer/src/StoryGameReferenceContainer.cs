using System;
using UnityEngine;

namespace StoryPlayer
{
	/// <summary>
	/// The game prefabs of the player scene, one per game type, set in the inspector.
	/// </summary>
	public class StoryGameReferenceContainer : MonoBehaviour
	{
		[Serializable]
		public class GameReference
		{
			public StoryGameType GameType;
			public GameObject Prefab;
		}

		public GameReference[] Games = new GameReference[0];

		/// <summary>
		/// Null when the scene holds no prefab for that game type.
		/// </summary>
		public GameObject GetGamePrefab(StoryGameType gameType)
		{
			var reference = Array.Find(Games, game => game.GameType == gameType);
			return reference != null ? reference.Prefab : null;
		}
	}
}
