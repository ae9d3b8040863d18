/*
 * Each time the object is enabled, stores a random float between the two bounds in the named
 * Animator parameter.
 */
using UnityEngine;

public class RandomFloat : MonoBehaviour
{
    public float minimumSeconds = 1;
    public float maximimumSeconds = 3;
    public string variableName;

    private void OnEnable()
    {
        var v = UnityEngine.Random.Range(minimumSeconds, maximimumSeconds);
        GetComponent<Animator>().SetFloat(variableName, v);
    }
}
