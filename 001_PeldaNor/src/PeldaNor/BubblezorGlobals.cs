/*
 * Empty marker events that signal the Waka game starting or ending.
 */
using UnityEngine;
using Flux;
using PeldaNor;

namespace PeldaNor
{
	public class WakaGameStartEvent : IFluxEvent {}
	public class WakaGameEndEvent : IFluxEvent {}
}
