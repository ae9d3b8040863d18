/*
 * Builds the scrolling list of term rows. It keeps existing rows, creates or destroys rows until
 * the count matches the terms, then calls Set on each row in order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class TermsScroler : MonoBehaviour
    {

		#region Fields		
		public TermsItem TermsPrefab;

		public RectTransform Placeholder;

		List<TermsItem> m_TermsList;
        #endregion Fields


        #region Public methods
        public void SetTerms(Terms terms, TermCallback callback)
		{
			// number of terms
			if (terms == null || terms.terms_conds == null || terms.terms_conds.Count == 0) return;


			if (m_TermsList == null) m_TermsList = new List<TermsItem>();


			// Resizing happens before the loop, so every index i has a row.
			UpdateList(terms.terms_conds.Count);

			for (int i = 0; i < terms.terms_conds.Count; i++)
			{

				m_TermsList[i].Set(terms.terms_conds[i], callback);

			}
		}
		#endregion Public methods

		#region Private methods




		void UpdateList(int n)
		{
			// A positive value means surplus rows: 5 rows and 3 terms give 2, and the last two are
			// destroyed. A negative value creates that many new rows.
			var currentN = m_TermsList.Count - n;

			var newHastForPlaceholder = Placeholder.sizeDelta;
			// Each row reserves 250 units of height, so 3 terms give 750.
			newHastForPlaceholder.y = n * 250.0f;

			Placeholder.sizeDelta = newHastForPlaceholder;

			if (currentN > 0)
			{
				for (int i = 0; i < currentN; i++)
				{
					var last = m_TermsList.Count - 1;
					Destroy(m_TermsList[last].gameObject);
					m_TermsList.RemoveAt(last);
				}
			}
			else if (currentN < 0)
			{
				for (int i = 0; i < Math.Abs(currentN); i++)
				{
					var tsItem = Instantiate(TermsPrefab);
					tsItem.gameObject.transform.SetParent(Placeholder, false);
					m_TermsList.Add(tsItem);
				}
			}

			// Returns the list to its starting scroll position.
			Placeholder.anchoredPosition = Vector2.zero;
		}
		#endregion Private methods
	}
}
