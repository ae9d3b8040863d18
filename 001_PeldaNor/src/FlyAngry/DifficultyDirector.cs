using UnityEngine;

namespace FlyAngry
{
	public class DifficultyDirector : MonoBehaviour
	{
		// Use this for initialization
		void Start()
		{

		}

		// Update is called once per frame
		void Update()
		{

		}
	}
}
