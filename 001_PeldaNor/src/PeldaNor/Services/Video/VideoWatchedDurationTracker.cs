/*
 * Measures wall-clock watching time. StartTracking notes the start time, StopTracking stores the
 * elapsed span, and the totals sum the stored spans. A repeated start or stop call is ignored
 * until the other one has been called.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

namespace PeldaNor.Services.Video
{
    public class VideoWatchedDurationTracker : MonoBehaviour
    {
        private DateTime m_StartTime;
        private bool m_IsTracking = false;
        private HashSet<TimeSpan> m_WatchedTimeSpans = new HashSet<TimeSpan>(); // Keep track of all time spans

        public int TotalDurationinMills
        {
            get
            {
                return (int) m_WatchedTimeSpans.Sum(x => x.TotalMilliseconds);
            }
        }

        public int TotalDurationInSeconds
        {
            get
            {
                // Fractional seconds are summed before truncating: spans of 1.5 s and 2.7 s give
                // 4200 ms in milliseconds and 4 here.
                return (int) m_WatchedTimeSpans.Sum(x => x.TotalSeconds);
            }
        }

        public int CurrentTime
        {
            get
            {
                if (!m_IsTracking)
                {
                    return TotalDurationinMills;
                }

                // Adds the segment still running, so the value keeps growing while tracking.
                return TotalDurationinMills + (int) (DateTime.Now - m_StartTime).TotalMilliseconds;
            }
        }

        public void ResetTracker()
        {
            // A running segment is dropped rather than stored.
            m_WatchedTimeSpans.Clear();
            m_IsTracking = false;
        }
        public void StartTracking()
        {
            if (m_IsTracking)
            {
                return;
            }

            m_StartTime = DateTime.Now;
            m_IsTracking = true;
        }

        public void StopTracking()
        {
            if (!m_IsTracking)
            {
                return;
            }

            m_WatchedTimeSpans.Add(DateTime.Now - m_StartTime);
            m_IsTracking = false;
        }

        public float GetNormalizedDuration(int maxDuration)
        {
            // Counts only stored spans: 4200 ms with a maxDuration of 10000 gives 0.42, and any
            // total above the maximum gives 1.
            return Mathf.Clamp(TotalDurationinMills, 0, maxDuration) / (float)(maxDuration);
        }
    }
}
