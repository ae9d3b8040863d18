/*
 * A serializable float series with a display color, kept as a sliding window of recent samples.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TimeGraphDataSet
{
    public Color m_displayColor;
    public List<float> m_data;

    private int m_maxEntries;

    public TimeGraphDataSet()
    {
        m_data = new List<float>();
    }

    public TimeGraphDataSet(Color color)
    {
        m_data = new List<float>();
        m_displayColor = color;
    }

    public void PushData(float y)
    {
        // With max 3 and data [a,b,c], pushing d drops a, leaving [b,c,d]. Until SetMaxEntries is
        // called the max is 0, which clears the list before each add, so only one value remains.
        while (m_data.Count > 0 && m_data.Count >= m_maxEntries) {
            m_data.RemoveAt(0);
        }

        m_data.Add(y);
    }

    public void Clear()
    {
        m_data.Clear();
    }

    public void SetMaxEntries(int maxEntries)
    {
        m_maxEntries = maxEntries;
    }
}
