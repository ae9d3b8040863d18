/*
 * Names the Animator float parameters that MasterEffectsController sets from its curve.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor.Utils
{
		[RequireComponent(typeof(Animator))]
		public class AnimatorParameterController : MonoBehaviour
		{
				public List<string> Parameters;

		}
}
