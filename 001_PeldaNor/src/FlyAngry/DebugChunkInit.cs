/*
 * At Start, writes to a UI text whether the PrefabListing singleton exists yet.
 */
using UnityEngine;
using UnityEngine.UI;
using FluxUnity;

namespace FlyAngry
{
	public class DebugChunkInit : MonoBehaviour
	{
		public BaseChunk Chunk;
		public Text MyText;
		public LevelSpawnParameters LevelParameters;

		void Start()
		{
			if (PrefabListing.Instance == null)
			{
				MyText.text = "PrefabListing is null";
				return;
			}

			MyText.text = "PrefabListing is NOT null";
		}

		void Update()
		{

		}
	}

}
