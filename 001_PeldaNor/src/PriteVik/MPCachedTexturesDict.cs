/*
 * Serializable concrete dictionary type mapping int keys to RenderTexture instances.
 */
using System;
using UnityEngine;

namespace PriteVik
{
	[Serializable]
	public class MPCachedTexturesDict : MPDictionary<int, RenderTexture>
	{
	}
}
