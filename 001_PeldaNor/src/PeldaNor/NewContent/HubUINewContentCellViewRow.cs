/*
 * Fills a row cell with item renderers. Each time the scroller assigns data, every renderer is
 * switched off, and then only as many as the row has items are switched on and given one item
 * each. Visibility notices from the scroller are passed on to all renderers.
 */
using UnityEngine;

namespace PeldaNor.NewContent
{
    public class HubUINewContentCellViewRow : HubUINewContentCellView
    {
        [SerializeField] private HubUINewContentItemRenderer[] _ItemRenderers;

        private RowData _RowData;

        public override void SetData(CellData data)
        {
            base.SetData(data);

            _RowData = data as RowData;

            ClearItemRenderers();
            
            if (_RowData != null)
            {
                // Bounded by both lengths: with four renderers and a row of two items, only the
                // first two are shown and the other two stay inactive.
                for (int i = 0; i < _ItemRenderers.Length && i < _RowData.Items.Length; i++)
                {
                    _ItemRenderers[i].gameObject.SetActive(true);
                    _ItemRenderers[i].Render(_RowData.Items[i]);
                }
            }
        }

        public void BecameVisible()
        {
            // Renderers that hold no item return at once from this call.
            foreach (HubUINewContentItemRenderer itemRenderer in _ItemRenderers)
            {
                itemRenderer.BecameVisible();
            }
        }

        public void BecameInvisible()
        {
            foreach (HubUINewContentItemRenderer itemRenderer in _ItemRenderers)
            {
                itemRenderer.BecameInvisible();
            }
        }

        private void ClearItemRenderers()
        {
            foreach (HubUINewContentItemRenderer itemRenderer in _ItemRenderers)
            {
                if (itemRenderer.gameObject.activeSelf)
                {
                    itemRenderer.gameObject.SetActive(false);
                }
            }
        }
    }
}
