/*
 * Two console diagnostics. Start seeds two MyRandom instances identically and logs paired draws,
 * then restores a saved state on one of them to compare the sequences. Update draws a growing
 * spiral of red debug lines from the object every frame and logs the point count.
 */
using FlyAngry;
using Flux;
using System;
using UnityEngine;

public class TestRandom : MonoBehaviour
{
	public float circleSpeed = 10;
    public float circleGrowSpeed = 1;
    public float circleMaxSize = 200;

    void Start ()
	{
		MyRandom random = new MyRandom(10001);
		MyRandom other = new MyRandom(10001);

		int a = random.Range(0, 10);
		int b = other.Range(0, 10);

		Debug.LogError("V1: " + a + " V2: " + b);

		// Captured after one draw from each instance and assigned back after three more pairs; the
		// lines labelled oV2 are the first ones logged after that restore.
		UnityEngine.Random.State s = other.State;

		a = random.Range(0, 10);
		b = other.Range(0, 10);

		Debug.LogError("V1: " + a + " V2: " + b);

		a = random.Range(0, 10);
		b = other.Range(0, 10);

		Debug.LogError("V1: " + a + " V2: " + b);

		a = random.Range(0, 10);
		b = other.Range(0, 10);

		Debug.LogError("V1: " + a + " V2: " + b);

		other.State = s;

		a = random.Range(0, 10);
		b = other.Range(0, 10);

		Debug.LogError("V1: " + a + " oV2: " + b);

        a = random.Range(0, 10);
        b = other.Range(0, 10);

        Debug.LogError("V1: " + a + " oV2: " + b);

        a = random.Range(0, 10);
        b = other.Range(0, 10);

        Debug.LogError("V1: " + a + " V2: " + b);
    }

    private void Update() {
        int nPoints = 0;
        float currentSize = 10;
        Vector3 sPos = this.transform.position;
        float currentAngle = 0;

        // Size starts at 10 and grows by circleGrowSpeed per point, so the defaults give (200 -
        // 10) / 1 = 190 points per frame.
        while (currentSize < circleMaxSize) {
            // Converts the angle from degrees to radians before the Sin and Cos calls.
            float x = Mathf.Sin(0.0174532924f * currentAngle) * currentSize;
            float y = Mathf.Cos(0.0174532924f * currentAngle) * currentSize;

            currentSize += circleGrowSpeed;
            currentAngle += circleSpeed;
            
            Vector3 v = new Vector3(sPos.x + x, sPos.y + y, sPos.z);
            Debug.DrawLine(v, v + Vector3.forward * 100f, Color.red);
            nPoints++;
        }

        Debug.LogError("Count: " + nPoints);
    }

}
