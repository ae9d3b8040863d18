/*
 * A Barrier subclass that adds nothing but an empty public constructor.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace FlyAngry
{
	public class WindmillControl : Barrier
	{
		public WindmillControl()
		{
		}
	}
}
