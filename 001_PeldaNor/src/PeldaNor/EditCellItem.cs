/*
 * Drives one editable hex cell sprite in a segment layout editor, and keeps a working copy apart
 * from the layout's own cell. Init builds the working copy at the given coordinates and starts it
 * deleted. SetCell binds a layout cell, and Reset copies that cell's restriction into the working
 * copy. ChangeCell edits the working copy and repaints the sprite from the owner's sprites and
 * colors. Save writes the working copy back to the layout cell, creates one if none is bound, or
 * clears it when the item is deleted.
 */
using UnityEngine;

namespace PeldaNor
{
    public class EditCellItem : MonoBehaviour
    {
        private SpriteRenderer m_SR;
        public HexSegmentCell EditCell { get; private set;}
        public HexSegmentCell LayoutCell { get; private set; }
        public bool Deleted { get; private set; }
        private SegmentLayoutManager m_Owner;

        void Start()
        {
        }

        /// <summary>
        /// Must run before any other call, because SetDeleted and ChangeCell read the sprite
        /// renderer and owner set here. The item starts deleted, with no layout cell.
        /// </summary>
        public void Init(int q, int r, long id, SegmentLayoutManager owner)
        {
            if (m_SR == null)
            {
                m_SR = GetComponent<SpriteRenderer>();
            }
            LayoutCell = null;
            m_Owner = owner;
            EditCell = new HexSegmentCell()
            {
                Q = q,
                R = r,
                ID = id
            };

            SetDeleted();
        }

        public void SetCell(HexSegmentCell lCell)
        {
            LayoutCell = lCell;
            Reset();
        }

        /// <summary>
        /// Discards unsaved edits by reloading the layout cell's restriction. With no layout cell
        /// bound, it shows the deleted look.
        /// </summary>
        public void Reset()
        {
            if (LayoutCell != null)
                ChangeCell(LayoutCell.Restriction, LayoutCell.RestrictionColorID);
            else
                SetDeleted();
        }

        public void ChangeCell(BubbleItemType type, int colorID)
        {
            EditCell.Restriction = type;
            EditCell.RestrictionColorID = colorID;
            Deleted = false;
            Color clr;
            // Color IDs are one-based and wrap around. With four colors, ID 1 picks entry 0 and ID
            // 5 picks entry 0 again. Zero or negative IDs fall back to yellow.
            if (EditCell.RestrictionColorID > 0)
            {
                 clr = m_Owner.ColorList[(EditCell.RestrictionColorID - 1) % m_Owner.ColorList.Count];
            }
            else
            {
                clr = Color.yellow;
            }
            // A type without a case keeps the previous sprite and color, even though Deleted has
            // already been cleared.
            switch (type)
            {
                case BubbleItemType.COLORED:
                    m_SR.sprite = m_Owner.ColoredSprite;
                    m_SR.color = clr;
                    break;
                case BubbleItemType.COLORED_STAR:
                    m_SR.sprite = m_Owner.StarSprite;
                    m_SR.color = clr;
                    break;
                    
                case BubbleItemType.BARRIER:
                    m_SR.sprite = m_Owner.BarrierSprite;
                    m_SR.color = Color.white;
                    break;

                case BubbleItemType.GOAL:
                    m_SR.sprite = m_Owner.GoalSprite;
                    m_SR.color = Color.white;
                    break;
            }
        }

        public void Save()
        {
            if (!Deleted)
            {
                if (LayoutCell != null)
                {
                    LayoutCell.Restriction = EditCell.Restriction;
                    LayoutCell.RestrictionColorID = EditCell.RestrictionColorID;
                }
                else
                {
                    LayoutCell = new HexSegmentCell()
                    {
                        ID = EditCell.ID,
                        Q = EditCell.Q,
                        R = EditCell.R,
                        Restriction = EditCell.Restriction,
                        RestrictionColorID = EditCell.RestrictionColorID
                    };
                }
            }
            else
            {
                // A deleted item drops its layout cell, so the removal takes effect only when Save
                // runs.
                LayoutCell = null;
            }
        }

        public void SetDeleted()
        {
            Deleted = true;
            m_SR.sprite = m_Owner.ColoredSprite;
            m_SR.color = Color.black;
        }
        
    }
}
