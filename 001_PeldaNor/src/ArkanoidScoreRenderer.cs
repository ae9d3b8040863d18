/*
 * Unity component whose Start and Update lifecycle methods have empty bodies.
 */
using UnityEngine;

public class ArkanoidScoreRenderer : MonoBehaviour
{
    #region Lifecycle
    private void Start()
    {

    }

    private void Update()
    {

    }

    #endregion
}
