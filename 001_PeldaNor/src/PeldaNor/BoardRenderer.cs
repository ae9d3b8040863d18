/*
 * Connects the board to the shared BubblezorStore. On start it registers as an observer and has
 * BoardManager build the board from the store's segment counts, difficulty, color list, surprise
 * image and family color. After that it passes bubble-add and bomb events from the store on to
 * BoardManager. Close runs the exit call only once, and OnDestroy unregisters only once.
 */
using UnityEngine;
using FluxUnity;

namespace PeldaNor
{
	public class BoardRenderer : FluxBaseRenderer 
	{
		public BoardManager Board;
	
		private BubblezorStore m_Store;
		private bool m_Unregistered;
		private bool m_WasBackButtonPressed;

		void Start () 
		{
			m_Store = FluxBaseMonoBehaviourStore<BubblezorStore>.Instance;
			m_Store.RegisterObserver(this);

			m_WasBackButtonPressed = false;
			
			Board.GenerateBoard(m_Store.NumSegCurDiff, m_Store.NumSegPrevDiff, m_Store.Difficulty, m_Store.ColorList, m_Store.SurpriseItem.imageDetail, m_Store.FamilyColor);
		}

		/// <summary>
		/// Null events and events of any other type are ignored. A root add passes a position
		/// instead of a touched bubble.
		/// </summary>
		public override void Refresh(IFluxEvent refreshEvent) 
		{
			if (refreshEvent != null)
			{
				if (refreshEvent is BubbleAddEvent)
				{
					BubbleAddEvent rAddEvt = (refreshEvent as BubbleAddEvent);

					Board.OnAdd(rAddEvt.Toucher, rAddEvt.Touched);
				}
				else if (refreshEvent is BubbleAddRootEvent)
				{
					BubbleAddRootEvent rAddEvt = (refreshEvent as BubbleAddRootEvent);

					Board.OnAdd(rAddEvt.Toucher, rAddEvt.Position);
				}
				else if (refreshEvent is BombExplodedEvent)
				{
					BombExplodedEvent rAddEvt = (refreshEvent as BombExplodedEvent);

					Board.OnExplode(rAddEvt.Exploder);
				}
			}
		}

		public void Close()
		{
			if (!m_WasBackButtonPressed)
			{
				m_WasBackButtonPressed = true;

				ContentManager.CloseExternalContent();
			}
		}
		
		void OnDestroy() 
		{
			if (!m_Unregistered)
			{
				m_Unregistered = true;
			
				if (m_Store != null)
				{
					m_Store.UnregisterObserver(this);
				}
			}
		}
	}
}
