/*
 * Event that carries the bubble which was just popped.
 */
using PeldaNor;
using FluxUnity;
using UnityEngine;

namespace PeldaNor {
	public class WakaBubblePopped : IFluxEvent  {
		public BaseWakaBubble Bubble;
	}
}
