/*
 * MonoBehaviour marked as IRoadBlock that declares no members of its own.
 */
using UnityEngine;

namespace GarneLia
{
	public class GenericBlocker : MonoBehaviour, IRoadBlock
	{
	}		
}
