/*
 * Declares a serializable ScriptableObject holding three integer fields, x, y and z.
 */
using System;

[System.Serializable]
public class Second : UnityEngine.ScriptableObject
{
    public int x;
    public int y;
    public int z;
}
