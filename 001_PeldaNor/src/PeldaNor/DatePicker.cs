/*
 * A date picker built from three number pickers for year, month and day. SetDate seeds them and
 * registers callbacks that track the current values; any change of month, or of year while
 * February is shown, rebuilds the day range. GetDate reads the three middle values back into a UTC
 * midnight DateTime.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	public class DatePicker : MonoBehaviour 
	{
		public NumberScrollPicker YearPicker;
		public NumberScrollPicker MonthPicker;
		public NumberScrollPicker DayPicker;
		int m_CurYear;
		int m_CurMonth;
		int m_CurDay;
		int m_TotalDays;

		void OnEnable()
		{
			
		}

		public void SetDate(System.DateTime date, int maxYear)
		{
			m_CurYear = date.Year;
			m_CurMonth = date.Month;
			m_CurDay = date.Day;

			// Years run from 100 years before the current year up to maxYear.
			YearPicker.SetRange(System.DateTime.Now.Year - 100, maxYear, m_CurYear, YearCallback);
			MonthPicker.SetRange(1, 12, m_CurMonth, MonthCallback);
			RecalculateDays(true);
		}

		public DateTime GetDate()
		{   
			m_CurYear = YearPicker.GetMidValue();
			m_CurMonth = MonthPicker.GetMidValue();
			m_CurDay = DayPicker.GetMidValue();

			return new DateTime(m_CurYear, m_CurMonth, m_CurDay, 0 , 0, 0 , DateTimeKind.Utc);
		}

		public void YearCallback(int num)
		{
			if (m_CurYear == num)
				return;
			m_CurYear = num;
			// Only February's length depends on the year, so other months need no new day range.
			if (m_CurMonth == 2)
				RecalculateDays(false);
		}

		public void MonthCallback(int num)
		{
			if (m_CurMonth == num)
				return;
			m_CurMonth = num;
			RecalculateDays(false);
		}

		public void DayCallback(int num)
		{
			if (m_CurDay == num)
				return;
			m_CurDay = num;
		}


		private void RecalculateDays(bool forceRecalc)
		{
			int total = System.DateTime.DaysInMonth(m_CurYear, m_CurMonth);
			// forceRecalc rebuilds the day picker even when the month length has not changed, as
			// SetDate needs.
			if (total != m_TotalDays || forceRecalc)
			{
				m_TotalDays = total;
				if (m_CurDay > m_TotalDays)
					m_CurDay -= m_CurDay- m_TotalDays;
				DayPicker.SetRange(1, m_TotalDays, m_CurDay, DayCallback);
			}
		}
	}
}
