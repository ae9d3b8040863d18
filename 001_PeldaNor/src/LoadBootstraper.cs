/*
 * Once enabled, starts loading Bootstrapscene asynchronously in single mode, which replaces the
 * scenes already loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadBootstraper : MonoBehaviour 
{
    void Start() 
    {
        // Load the Bootstrap scene
        SceneManager.LoadSceneAsync("Bootstrapscene");
    }
    private void Update()
    {
        
    }
}
