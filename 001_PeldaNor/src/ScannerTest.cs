/*
 * Moves the object toward a target point and scans for the next one on arrival, drawing a red
 * debug line to the current target. ScanNextPoint sphere-casts over a grid of pitch and yaw angles
 * and keeps the farthest hit above height 24 that lies more than 10 units away.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

public class ScannerTest : MonoBehaviour
{
	public float HSweepAngle = 90;
	public float VSweepAngle = 45;

	public int HSweepSegments = 20;
	public int VSweepSegments = 3;

	public float Speed = 10;

	private List<Vector3> _PointList;
	private Vector3? _TPos;

	private void Start ()
	{
	}

	private void Update ()
	{
		if(_TPos.HasValue) {
			if(_TPos.Value != transform.position) {
				transform.position = Vector3.MoveTowards(transform.position, _TPos.Value, Time.deltaTime * Speed);
			} else {
				_TPos = ScanNextPoint();
			}

			Debug.DrawLine(transform.position, _TPos.Value, Color.red);
		} else {
			_TPos = ScanNextPoint();
		}
	}

    [ShowInInspector]
	private Vector3 ScanNextPoint()
	{
		Vector3 result = transform.position;

		float distance = 0;
		bool foundPoint = false;
		//Check front
		int nStartUp = (int)(-VSweepAngle * 0.5f);
		int nEndUp = (int)(VSweepAngle * 0.5f);
		// Steps are truncated to integers: 45 over 3 segments gives 15, so pitch takes -22, -7 and
		// 8 and stops before 22; with the defaults, yaw steps by 4 from -45 to 41.
		int nUpIncrement = (int)(VSweepAngle / VSweepSegments);

		int nStartRight = (int)(-HSweepAngle * 0.5f);
		int nEndRight = (int)(HSweepAngle * 0.5f);
		int nRightIncrement = (int)(HSweepAngle / HSweepSegments);

		Vector3 curPosition = transform.position;

		for(int j = nStartUp; j < nEndUp; j += nUpIncrement) {
			for(int i = nStartRight; i < nEndRight; i += nRightIncrement) {
				Quaternion currentQuater = Quaternion.Euler(j, i, 0);

				Vector3 dir = currentQuater * Vector3.forward;

				RaycastHit hit;

				// Adding and subtracting curPosition cancels out, so dirX is just the rotated
				// forward vector.
				dir = curPosition + dir.normalized * 5f - curPosition;
				Vector3 dirX = dir.normalized;

				if(Physics.SphereCast(curPosition, 2f, dirX, out hit) && hit.point.y > 24f) {
					dir = (hit.point - curPosition);
					float sqrMag = dir.sqrMagnitude;
					if(sqrMag > distance && sqrMag > 100f) {
						foundPoint = true;

						distance = sqrMag;
						// Aims 100 units back along the cast from the hit point.
						result = hit.point - dirX * 100f;
					}
				}
			}
		}

		if(!foundPoint) {
			// With no qualifying hit, it targets 100 units along world forward.
			result = curPosition + Vector3.forward * 100;
		}

		return result;
	}

	private void OnDrawGizmos()
	{
	}
}
