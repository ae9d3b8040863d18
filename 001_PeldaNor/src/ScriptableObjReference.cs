/*
 * Holds a PrefabListing reference on a GameObject, assigned in the Inspector.
 */
using FlyAngry;
using UnityEngine;

public class ScriptableObjReference : MonoBehaviour
{
    public PrefabListing Reference;
}
