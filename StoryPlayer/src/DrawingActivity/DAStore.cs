/*
 * Holds the drawing activity's state as Flux store 2 on the SPDispatcher: palette, selected tool,
 * current color, the mixer's two colors, and assets copied from DAGameParams. LoadAssets moves
 * GameState from Initializing to Ready, and StartGame moves Ready to Playing; StartGame called at
 * any other time only logs an error. OnDispatch turns actions into changes. Picking a color shifts
 * the mixer's left color right and puts the new one left, mixing blends both into the current
 * color, and tool actions set SelectedTool. Each change reaches observers through EmitChanges,
 * with an event object where the cause matters.
 */
using UnityEngine.Events;
using FluxUnity;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace StoryPlayer.DrawingActivity
{
	public class DAStore : FluxBaseMonoBehaviourStore<DAStore>
	{
		public enum Tool
		{
			Rubber,
			Bucket
		}

		public override int FluxStoreID { get { return 2; } }

		public override IFluxDispatcher Dispatcher
		{
			get { return FluxDispatcher<SPDispatcher>.Instance; }
		}
			
		public Tool SelectedTool;

		public MiniGameState GameState { get; private set; }

		/// <summary>
		/// The older name of the game states the tool buttons compare with.
		/// </summary>
		public static class eGameState
		{
			public const MiniGameState AssetsLoaded = MiniGameState.AssetsLoaded;
		}

		public List<Color32> ColorPalette { get; private set; }
		public Color32 SelectedButtonColor { get; private set; }

		public Sprite ColoringPage;

		public Canvas GameCanvas;
		public AudioSource GameAudioSource;

		public Sprite RubberIcon { get; private set; }
		public Sprite BucketIcon { get; private set; }

		public AudioClip PaintBucketSound { get; private set; }
		public AudioClip EraseSound { get; private set; }
		public AudioClip ChooseColorSound { get; private set; }
		public AudioClip MixColorSound { get; private set; }

		public HorizontalLayoutGroup ToolsGroup;
		public LayoutElement BucketToolElement;
		public LayoutElement RubberToolElement;
		public Vector2 BucketToolSize { get; private set; }
		public Vector2 RubberToolSize { get; private set; }
		public float ToolsHorizontalSpacing { get; private set; }

		public UnityEvent OnGameStarted;
		public UnityEvent OnGameLost;
		public UnityEvent OnGameEnded;

		/// <summary>
		/// All three colors start white until a color is picked.
		/// </summary>
		public Color32 CurrentColor = new Color32(255, 255, 255, 255);
		public Color32 ColorMixerLeftColor = new Color32(255, 255, 255, 255);
		public Color32 ColorMixerRightColor = new Color32(255, 255, 255, 255);

		protected override void Initialize()
		{
			base.Initialize();
			GameState = MiniGameState.None;
			// The canvas renders for the main camera, which the page renderer also uses to map
			// screen points.
			GameCanvas.worldCamera = Camera.main;
		}

		public void LoadAssets(DAGameParams gParams)
		{
			GameState = MiniGameState.Initializing;

			ColoringPage = gParams.ColoringPage;

			ColorPalette = gParams.ColorPalette;
			ProcessColorPalette();
			SelectedButtonColor = gParams.SelectedButtonColor;

			RubberIcon = gParams.RubberIcon;
			BucketIcon = gParams.BucketIcon;

			PaintBucketSound = gParams.PaintBucketSound;
			EraseSound = gParams.EraseSound;
			ChooseColorSound = gParams.ChooseColorSound;
			MixColorSound = gParams.MixColorSound;

			BucketToolSize = gParams.BucketToolSize;
			RubberToolSize = gParams.RubberToolSize;
			ToolsHorizontalSpacing = gParams.ToolsHorizontalSpacing;

			RubberToolElement.gameObject.SetActive (true);
			BucketToolElement.preferredWidth = BucketToolSize.x;
			BucketToolElement.preferredHeight = BucketToolSize.y;

			RubberToolElement.preferredWidth = RubberToolSize.x;
			RubberToolElement.preferredHeight = RubberToolSize.y;
			ToolsGroup.spacing = ToolsHorizontalSpacing;

			// Bucket becomes the tool each time assets load.
			SelectedTool = Tool.Bucket;
			GameState = MiniGameState.Ready;
			// Ready is set before emitting, so observers that check GameState in Refresh see it.
			EmitChanges(new DAAssetsLoaded());
		}

		public override void OnDispatch(IFluxAction action)
		{
			if(action is DA_COLOR_SELECTED)
			{
				SelectColor(((DA_COLOR_SELECTED)action).Color);
			}
			else if(action is DA_COLOR_MIX)
			{
				MixColors();
			}
			else if(action is DA_RUBBER_SELECTED)
			{
				SelectedTool = Tool.Rubber;
				EmitChanges(new DAToolSelected() { SelectedTool = SelectedTool});
			}
			else if(action is DA_BUCKET_SELECTED)
			{
				SelectedTool = Tool.Bucket;
				EmitChanges(new DAToolSelected() { SelectedTool = SelectedTool});
			}
			else if(action is DABucketFill)
			{
				// The fill action is re-emitted unchanged, so observers receive its color.
				EmitChanges(action as DABucketFill);
			}
		}
			
		public void StartGame()
		{
			if(GameState != MiniGameState.Ready)
			{
				Debug.LogError("Tried to start game without initializing it");
				return;
			}

			GameState = MiniGameState.Playing;

			if(OnGameStarted != null)
				OnGameStarted.Invoke();

			EmitChanges(new DAGameStarted());
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (GameAudioSource != null && clip != null && !GameAudioSource.isPlaying)
				GameAudioSource.PlayOneShot(clip);
		}

		private void SelectColor(Color32 color, bool applyToMixer = true)
		{
			// The sound plays even when the same color is picked again, but only a different color
			// changes state and notifies observers.
			PlayOneShot (ChooseColorSound);

			if (!color.Equals (CurrentColor)) 
			{
				CurrentColor = color;

				if (applyToMixer) 
				{
					// For example, mixer (A, B) and a pick of C gives (C, A); the old right color
					// drops out.
					ColorMixerRightColor = ColorMixerLeftColor;
					ColorMixerLeftColor = CurrentColor;
				}

				EmitChanges();
			}
		}

		private void MixColors()
		{
			PlayOneShot (MixColorSound);

			// Lerp at 0.5 averages each channel. For example, (255,0,0) and (0,0,255) give
			// (127,0,127).
			Color32 mixedColor = MixedColor (ColorMixerLeftColor, ColorMixerRightColor);
			mixedColor = AdjustColor (mixedColor);
			CurrentColor = mixedColor;

			// Both halves take the mix, so mixing again without a new pick repeats the same color.
			ColorMixerLeftColor = mixedColor;
			ColorMixerRightColor = mixedColor;
			EmitChanges ();
		}

		private Color32 MixedColor(Color32 colorA, Color32 colorB)
		{
			return Color32.Lerp (colorA, colorB, 0.5f);
		}

		private void ProcessColorPalette()
		{
			// The list is the one passed in DAGameParams, so its entries change there too.
			for (int i = 0; i < ColorPalette.Count; i++) 
			{
				ColorPalette [i] = AdjustColor (ColorPalette [i]);
			}
		}

		private Color32 AdjustColor(Color32 color)
		{
			float epsilon = 0.01f;

			// Channels are bytes, so differences under 0.01 mean exact equality, and only pure
			// grays match. Red moves down by 5 when above 6, and up by 5 otherwise. For example,
			// white becomes (250,255,255) and black becomes (5,0,0).
			if (Mathf.Abs (color.r - color.g) < epsilon && Mathf.Abs(color.r - color.b) < epsilon) 
			{
				int diff = 5;
				if (color.r > diff + 1)
					color.r = (byte)(color.r - diff);
				else
					color.r = (byte)(color.r + diff);
			}

			return color;
		}
	}

	/// <summary>
	/// These are the inputs to DAStore.LoadAssets. GetDefault fills only tool sizes and spacing,
	/// leaving page, palette, icons and sounds null; a null page makes DAPageRenderer use a blank
	/// canvas.
	/// </summary>
	public class DAGameParams : IGameParams
	{
		public Sprite ColoringPage;
		public List<Color32> ColorPalette;
		public Color32 SelectedButtonColor;
		public Sprite RubberIcon;
		public Sprite BucketIcon;
		public AudioClip PaintBucketSound;
		public AudioClip EraseSound;
		public AudioClip ChooseColorSound;
		public AudioClip MixColorSound;

		public Vector2 BucketToolSize;
		public Vector2 RubberToolSize;
		public float ToolsHorizontalSpacing;

		public static DAGameParams GetDefault()
		{
			return new DAGameParams()
			{
				BucketToolSize = new Vector2(90, 90),
				RubberToolSize = new Vector2(90, 90),
				ToolsHorizontalSpacing = 30
			};
		}
	}
}
