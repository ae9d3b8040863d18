/*
 * Empty marker event raised when a Waka star is earned.
 */
using FluxUnity;
using PeldaNor;
using UnityEngine;
using UnityEngine.UI;
using SimpleSQL;

namespace PeldaNor
{
	public class WakaStarEarned : IFluxEvent {}
}
