/*
 * Declares the drawing activity's messages. Action classes are dispatched through the SPDispatcher
 * to DAStore.OnDispatch. Event classes are passed to EmitChanges, so an observer's Refresh can
 * tell which change triggered it. Action payload fields carry data such as the chosen color.
 */
using FluxUnity;
using UnityEngine;

namespace StoryPlayer.DrawingActivity
{
	public class DA_COLOR_SELECTED : IFluxAction
	{
		public Color32 Color;
	}

	public class DA_COLOR_MIX : IFluxAction
	{
		public DA_COLOR_MIX(){}
	}

	public class DA_RUBBER_SELECTED : IFluxAction
	{
		public DA_RUBBER_SELECTED(){}
	}

	public class DA_BUCKET_SELECTED : IFluxAction
	{
		public DA_BUCKET_SELECTED(){}
	}

	public class DA_BRUSH_SELECTED : IFluxAction
	{
		public DA_BRUSH_SELECTED(){}
	}

	public class DA_STROKE_BEGIN : IFluxAction
	{
		public DA_STROKE_BEGIN(){}
	}

	public class DA_STROKE_DRAG : IFluxAction
	{
		public DA_STROKE_DRAG(){}
	}

	public class DA_STROKE_END : IFluxAction
	{
		public DA_STROKE_END(){}
	}

	public class DAGameStarted : IFluxEvent
	{
		public DAGameStarted(){}
	}

	public class DAGameEnded : IFluxEvent
	{
		public DAGameEnded(){}
	}

	public class DAAssetsLoaded : IFluxEvent
	{
		public DAAssetsLoaded(){}
	}

	/// <summary>
	/// This is both an action and an event. DAPageRenderer dispatches it after a fill, and DAStore
	/// re-emits the same object to its observers.
	/// </summary>
	public class DABucketFill : IFluxAction, IFluxEvent
	{
		public Color FillColor;
	}

	public class DAToolSelected : IFluxEvent
	{
		public DAStore.Tool SelectedTool;
	}
}
