/*
 * Samples the frame rate over windows of 1/updateRateSeconds seconds, 0.25 s by default, carrying
 * each window's excess time into the next. After ten seconds it turns off the light's shadows if
 * the latest reading is at or below MinFPS, then deactivates itself. The static flag makes later
 * instances turn shadows off at Start without measuring.
 */
using UnityEngine;

public class Optimizer : MonoBehaviour
{
    public float updateRateSeconds = 4.0F;
    public float MinFPS = 30;
    public Light _LightSource;

    int frameCount;
    float dt = 0.0F;
    [SerializeField] private float _FPS;
    private float _StartCheck;
    static private bool _DisableShadows;
    
    private void Start()
    {
        if ( _DisableShadows)
        {
            _DisableShadows = true;
            _LightSource.shadows = LightShadows.None;
            this.gameObject.SetActive(false);
        }
        else
        {
            _StartCheck = Time.time;
        }
    }
    private void Update()
    {
        frameCount++;
        dt += Time.unscaledDeltaTime;
        if (dt > 1.0 / updateRateSeconds)
        {
            _FPS = frameCount / dt;
            frameCount = 0;
            dt -= 1.0F / updateRateSeconds;
        }

        if (Time.time - _StartCheck > 10)
        {
            if (_FPS <= MinFPS)
            {
                _DisableShadows = true;
                _LightSource.shadows = LightShadows.None;
            }
            this.gameObject.SetActive(false);
        }
    }
}
