/*
 * Compares Unity's timing values with deltas measured from Time.time, exposing each in public
 * fields, and feeds the measured deltas into a MyClock. Update applies CTimeScale to
 * Time.timeScale every frame, and FixedUpdate measures the gap between fixed steps. MyClock scales
 * each delta by its TimeScale but advances Time only on fixed steps.
 */
using FlyAngry;
using Flux;
using FluxUnity;
using Sirenix.OdinInspector;
using UnityEngine;

public class TimeTester : MonoBehaviour
{
    public float TimeCurrentTime;
	public float CalcTime;
    public float TimeDeltaTime;
    public float TimeFixedDeltaTime;
    public float CTimeScale = 1;
	
	public float _DeltaTime;
	public float _FixedDeltaTime;

	private float _LastFixedTime;
	private float _Lastime;

    public MyClock Clock;
    

	// Use this for initialization
	void Start ()
    {
		CalcTime = Time.time;
		_LastFixedTime = Time.time;
		_Lastime = Time.time;
        Time.timeScale = CTimeScale;
        TimeCurrentTime = Time.time;

        Clock = new MyClock();
        Clock.TimeScale = 1;
    }

	// Update is called once per frame
	void Update ()
	{
        Time.timeScale = CTimeScale;
        TimeCurrentTime = Time.time;
        TimeDeltaTime = Time.deltaTime;

		_DeltaTime = (Time.time - _Lastime);

		_Lastime = Time.time;

		CalcTime += _DeltaTime;

		Clock.UpdateTime(_DeltaTime);
	}

	void FixedUpdate()
	{
        // Inside FixedUpdate, Time.time reports fixed time, so this gap normally matches
        // Time.fixedDeltaTime.
        _FixedDeltaTime = (Time.time - _LastFixedTime);
        _LastFixedTime = Time.time;
		TimeFixedDeltaTime = Time.fixedDeltaTime;

        Clock.UpdateFixedTime(_FixedDeltaTime);
    }
}

public class MyClock
{
    public float TimeScale;
    public float Time;
    public float DeltaTime;
    public float FixedDeltaTime;

    public MyClock()
    {
        Time = 0;
        DeltaTime = 0;
        FixedDeltaTime = 0;
    }

	public void UpdateTime(float dTime)
	{
        DeltaTime = dTime * TimeScale;
    }

    public void UpdateFixedTime(float dTime)
    {
        FixedDeltaTime = dTime * TimeScale;
        // Time accumulates only here: fixed steps of 0.02 at TimeScale 1 add 1.0 after 50 steps.
        Time += FixedDeltaTime;
    }
}
