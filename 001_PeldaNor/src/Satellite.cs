/*
 * Orbits the parent around Axis at Speed degrees per second while spinning Model at 100 degrees
 * per second, and does nothing when unparented.
 */
using UnityEngine;

public class Satellite: MonoBehaviour
{
  public Vector3 Axis;
  public Transform Model;
  public float Speed = 1.0f;

	void Update () 
  {
    if (transform.parent != null)
    {
      this.transform.RotateAround(transform.parent.position, Axis, Speed * Time.deltaTime);
      Model.Rotate (Vector3.up,  100f * Time.deltaTime);
    }
  }
}
