/*
 * Shows the current child's portrait, name and star count in a frame that slides in from one of
 * eight screen corners, and animates stars flying to or from it. Show and Hide drive a three-state
 * machine with only one DOTween running at a time, and each acts only from its resting state,
 * otherwise calling its callback at once. Star changes are kept as pending earned and used totals
 * that reach the child's progress only when Save is called, and Show resets them. The renderer
 * observes UserManagerStore and reloads its data on each Refresh.
 */
namespace PeldaNor
{
	using FluxUnity;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using DG.Tweening;

	[PrefabSettings("avatarframeprefab", false)]
	public class AvatarFrameRenderer : AssetSingleton<AvatarFrameRenderer>, IFluxRenderer, IFluxStoreObserver
	{
		public RectTransform RootTransform;
		public RectTransform StarHolder;

		public Canvas FrameCanvas;
		public Image ImgPortrait;
		public Text TextName;

		public Text TextStarCount;
		public Animator AvatarAnimator;

		public AvatarStarTrail AvatarStarPrefab;
		public int MaxStars = 10;

		public UnityEngine.Events.UnityAction<AvatarFrameRenderer> OnClickAction;

		public GameObject NamePlate;
		public GameObject BlockPanel;

		public Child Child { get; private set; }

		private UserManagerStore m_Store;

		/// <summary>
		/// Set once OnDestroy has unregistered from the store, so unregistration runs a single
		/// time.
		/// </summary>
		bool m_Uregistered;

		bool m_Activated;
		Recycler m_Recycler;

		#region Control Variables

		/// <summary>
		/// Activating covers both the slide in and the slide out; Show needs Inactive to start and
		/// Hide needs Activated.
		/// </summary>
		private enum ActivationStatus
		{
			Inactive,
			Activating,
			Activated
		}

		struct CornerInfo
		{
			public Vector2 Min;
			public Vector2 Max;
			public Vector2 StartPos;
			public Vector2 TargetPos;
		}

		ActivationStatus m_State = ActivationStatus.Inactive;
		CornerSlideType m_CurrentCorner = CornerSlideType.UpperRightHorizontal;
		Tweener m_CurrentTween;

		/// <summary>
		/// Each entry anchors the frame to one screen corner (min and max anchors are equal) and
		/// slides it between two offsets that differ only in the sign of one axis: x for the
		/// Horizontal entries, y for the Vertical ones.
		/// </summary>
		Dictionary<CornerSlideType, CornerInfo> m_CornerInfoList = new Dictionary<CornerSlideType, CornerInfo>()
		{
			{
				CornerSlideType.UpperRightHorizontal,
				new CornerInfo(){
					Min = Vector2.one,
					Max = Vector2.one,
					StartPos = new Vector2(135, -135),
					TargetPos = new Vector2(-135, -135),
				}
			},
			{
				CornerSlideType.UpperRightVertical,
				new CornerInfo(){
					Min = Vector2.one,
					Max = Vector2.one,
					StartPos = new Vector2(-135, 135),
					TargetPos = new Vector2(-135, -135),
				}
			},
			{
				CornerSlideType.LowerRightHorizontal,
				new CornerInfo(){
					Min = Vector2.right,
					Max = Vector2.right,
					StartPos = new Vector2(135, 135),
					TargetPos = new Vector2(-135, 135),
				}
			},
			{
				CornerSlideType.LowerRightVertical,
				new CornerInfo(){
					Min = Vector2.right,
					Max = Vector2.right,
					StartPos = new Vector2(-135, -135),
					TargetPos = new Vector2(-135, 135),
				}
			},
			{
				CornerSlideType.LowerLeftHorizontal,
				new CornerInfo(){
					Min = Vector2.zero,
					Max = Vector2.zero,
					StartPos = new Vector2(-135, 135),
					TargetPos = new Vector2(135, 135),
				}
			},
			{
				CornerSlideType.LowerLeftVertical,
				new CornerInfo(){
					Min = Vector2.zero,
					Max = Vector2.zero,
					StartPos = new Vector2(135, -135),
					TargetPos = new Vector2(135, 135),
				}
			},
			{
				CornerSlideType.UpperLeftHorizontal,
				new CornerInfo(){
					Min = Vector2.up,
					Max = Vector2.up,
					StartPos = new Vector2(-135, -135),
					TargetPos = new Vector2(135, -135),
				}
			},
			{
				CornerSlideType.UpperLeftVertical,
				new CornerInfo(){
					Min = Vector2.up,
					Max = Vector2.up,
					StartPos = new Vector2(135, 135),
					TargetPos = new Vector2(135, -135),
				}
			},
		};

		/// <summary>
		/// Pending star totals and their tracking labels, committed by Save; the totals only grow
		/// by absolute values, so they are never negative.
		/// </summary>
		int _EarnedStars = 0;
        string _EarnedLabel;
		int _UsedStars = 0;
        string _UsedLabel;


		/// <summary>
		/// Resting scale of the star counter, captured in Start and restored after each shake.
		/// </summary>
		Vector2 _TSScale;

		#endregion

		void Start()
		{
			m_Store = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance;
			// Registering before SetData lets later store events reach Refresh.
			m_Store.RegisterObserver(this);
			SetData(m_Store.CurrentChild);
			FrameCanvas.worldCamera = Camera.main;
			FrameCanvas.sortingLayerName = "AvatarFrame";
			m_Recycler = GetComponent<Recycler>();

			_EarnedStars = _UsedStars = 0;

			_TSScale = TextStarCount.transform.localScale;
		}

		public void PingStarsCount()
		{
			TextStarCount.text = Child.CurrentProgress.CurrentStarCount.ToString();
			// Shakes for 1 second with strength 1 and vibrato 10, then puts back the resting scale
			// captured in Start.
			TextStarCount.transform.DOShakeScale(1f, 1, 10, 90, true).OnComplete(() =>
			{
				TextStarCount.transform.localScale = _TSScale;
			});
		}

		public void Refresh(IFluxEvent refreshEvent)
		{
			SetData(m_Store.CurrentChild);
		}

		void SetData(Child child)
		{
			Child = child;
			SetImgAlfa(1);
			ImageHelper.LoadSpriteIntoImage(ImgPortrait, child.Avatar.ImgPortrait);
			TextName.text = child.Avatar.Name;
			TextStarCount.text = child.CurrentProgress.CurrentStarCount.ToString();
		}

		public void Show(CornerSlideType corner, Vector2 padding, UnityEngine.Events.UnityAction callback, bool block = false, float showIn = 1.5f)
		{
			// Pending totals are cleared on every call, even when the frame is already shown, so
			// earlier unsaved changes are dropped.
			_EarnedStars = _UsedStars = 0;
			BlockPanel.SetActive(block);

			// Already showing or moving: the callback runs at once and no new slide starts.
			if (m_State != ActivationStatus.Inactive)
			{
				if (callback != null)
				{
					callback();
				}
				return;
			}

			NamePlate.SetActive(!FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest);

			m_State = ActivationStatus.Activating;
			m_CurrentCorner = corner;
			RootTransform.anchorMax = m_CornerInfoList[corner].Max;
			RootTransform.anchorMin = m_CornerInfoList[corner].Min;
			RootTransform.anchoredPosition = m_CornerInfoList[corner].StartPos;

			// Padding pushes the target further from the corner along each axis: for
			// UpperRightHorizontal, target (-135,-135) with padding (100,0) becomes (-235,-135).
			var targetPos = m_CornerInfoList[corner].TargetPos;
			targetPos.x += Mathf.Sign(targetPos.x) * padding.x;
			targetPos.y += Mathf.Sign(targetPos.y) * padding.y;
			// Killing the running tween without completing it keeps its OnComplete from firing
			// later and overwriting m_State.
			if (m_CurrentTween != null)
			{
				m_CurrentTween.Kill();
			}
			m_CurrentTween = RootTransform.DOAnchorPos(targetPos, showIn).OnComplete(() =>
			{
				m_State = ActivationStatus.Activated;
				if (callback != null)
				{
					callback();
				}
			});
		}

		public void Hide()
		{
			Hide(null);
		}

		public void HideAndUnload()
		{
			Hide(null);
		}

		/// <summary>
		/// Slides back to the StartPos of the corner used by the last Show. BlockPanel is switched
		/// off whether or not a slide happens, always after the callback.
		/// </summary>
		public void Hide(UnityEngine.Events.UnityAction callback, float hideTime = 1.5f)
		{
			if (m_State != ActivationStatus.Activated)
			{
				if (callback != null)
				{
					callback();
				}
				BlockPanel.SetActive(false);
				return;
			}
			m_State = ActivationStatus.Activating;
			if (m_CurrentTween != null)
			{
				m_CurrentTween.Kill();
			}
			m_CurrentTween = RootTransform.DOAnchorPos(m_CornerInfoList[m_CurrentCorner].StartPos, hideTime).OnComplete(() =>
			{
				m_State = ActivationStatus.Inactive;
				if (callback != null)
				{
					callback();
				}
				BlockPanel.SetActive(false);
			});
		}

		/// <summary>
		/// The star holder's world position in this object's local space, used as an endpoint for
		/// every star flight.
		/// </summary>
		Vector3 CalculateStarPos()
		{
			return transform.InverseTransformPoint(StarHolder.transform.position);
		}

		/// <summary>
		/// Updates the counter without animation by adding |value| to the pending earned total and
		/// showing the stored count plus all pending earned stars; pending used stars are not
		/// subtracted here.
		/// </summary>
		public void IncrementStarsNow(int value, StarSource source)
		{
			int finalStars = m_Store.CurrentChild.CurrentProgress.CurrentStarCount;
			_EarnedStars += Mathf.Abs(value);
			finalStars += _EarnedStars;
			_EarnedLabel = source.ToString();

			TextStarCount.text = finalStars.ToString();
		}

		public void IncrementStars(int value, StarSource starSource, Vector3 source, UnityEngine.Events.UnityAction callback)
		{
			StartCoroutine(MoveStars(value, starSource.ToString(), transform.InverseTransformPoint(source), CalculateStarPos(), callback));
		}

		public void DecreaseStars(int value, StarUsers sUser, Vector3 target, UnityEngine.Events.UnityAction callback)
		{
			// The negated value makes MoveStars fly stars from the holder out to the target and
			// count down.
			StartCoroutine(MoveStars(-value, sUser.ToString(), CalculateStarPos(), transform.InverseTransformPoint(target), callback));
		}

		public void DecreaseStars(int value, string trackingLabel, Vector3 target, UnityEngine.Events.UnityAction callback)
		{
			StartCoroutine(MoveStars(-value, trackingLabel, CalculateStarPos(), transform.InverseTransformPoint(target), callback));
		}

		/// <summary>
		/// Flies at most MaxStars trails, 0.1 seconds apart, each standing for starValue stars,
		/// then waits for all of them to arrive before showing the exact count and recording the
		/// change as pending. Example: value 25 with MaxStars 10 gives starValue 2.5 and 10 trails,
		/// so the counter steps by (int)2.5 = 2 per trail, 20 in all, before the final line shows
		/// the true total. Value 3 gives starValue 1 and 3 trails.
		/// </summary>
		IEnumerator MoveStars(int value, string label, Vector3 source, Vector3 target, UnityEngine.Events.UnityAction callback)
		{
			int startCount = m_Store.CurrentChild.CurrentProgress.CurrentStarCount;
			float starValue = Mathf.Abs(value) / (float)MaxStars;
			int reached = 0;

			// Below one star per trail the value is raised to 1, so small amounts still step the
			// counter by whole stars.
			if (starValue < 1)
			{
				starValue = 1;
			}

			int count = Mathf.Abs(value);
			if (count > MaxStars)
			{
				count = MaxStars;
			}

			List<AvatarStarTrail> list = new List<AvatarStarTrail>();

			for (int i = 0; i < count; i++)
			{
				AvatarStarTrail trail = (m_Recycler.Create(AvatarStarPrefab) as AvatarStarTrail);
				list.Add(trail);
				trail.transform.SetParent(FrameCanvas.transform);

				// Earned stars count up as each trail lands; used stars count down as each trail
				// leaves.
				if (value > 0)
				{
					trail.MoveTo(source, target,
						() =>
						{
							startCount += (int)starValue;
							TextStarCount.text = startCount.ToString();
							// reached counts arrivals and picks the next trail in creation order
							// to recycle.
							m_Recycler.Recycle(list[reached]);
							reached++;
						}
					);
				}
				else
				{
					startCount -= (int)starValue;
					TextStarCount.text = startCount.ToString();
					trail.MoveTo(source, target,
						() =>
						{
							m_Recycler.Recycle(list[reached]);
							reached++;
						}
					);
				}
				yield return new WaitForSeconds(0.1f);
			}

			// Polls once per frame until every trail callback has run; a value of 0 gives count 0
			// and skips straight past.
			while (count != reached)
			{
				yield return null;
			}

			// The shown total is the stored count plus all pending stars of the same direction, so
			// overlapping animations end on the cumulative figure.
			int finalStars = m_Store.CurrentChild.CurrentProgress.CurrentStarCount;
			if (value > 0)
			{
				_EarnedStars += Mathf.Abs(value);
				finalStars += _EarnedStars;
				_EarnedLabel = label;
			}
			else if (value < 0)
			{
				_UsedStars += Mathf.Abs(value);
				finalStars -= _UsedStars;
				_UsedLabel = label;
			}
			TextStarCount.text = finalStars.ToString();


			if (callback != null)
			{
				callback();
			}
		}

		/// <summary>
		/// Commits the pending totals to the child's progress under the last label given, zeroes
		/// them and dispatches a portrait refresh; a zero total makes no progress call.
		/// </summary>
		public void Save()
		{
			if (_EarnedStars > 0)
			{
				m_Store.CurrentChild.CurrentProgress.AddStars(_EarnedStars, _EarnedLabel);
			}
			if (_UsedStars > 0)
			{
				m_Store.CurrentChild.CurrentProgress.UseStars(_UsedStars, _UsedLabel);
			}

			_EarnedStars = 0;
			_UsedStars = 0;

			FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubRefreshPortrait());
		}

		public void Clear()
		{
			SetImgAlfa(0);
			TextName.text = "";
		}

		/// <summary>
		/// Only alpha changes: Clear hides the portrait with 0 and SetData shows it again with 1.
		/// </summary>
		void SetImgAlfa(float alfa)
		{
			Color c = ImgPortrait.color;
			c.a = alfa;
			ImgPortrait.color = c;
		}

		public void OnClick()
		{
			if (OnClickAction != null)
			{
				OnClickAction(this);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (!m_Uregistered)
			{
				m_Uregistered = true;
				// The store may already be gone during teardown, hence the existence check.
				if (FluxBaseMonoBehaviourStore<UserManagerStore>.InstanceExists)
				{
					FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.UnregisterObserver(this);
				}
			}
		}

		public static void DebugOverrideStars()
		{
			FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.OverrideStars(100);
		}


	}

}
