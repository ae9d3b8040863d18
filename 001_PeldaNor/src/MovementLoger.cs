/*
 * Writes one line per frame to position_log.txt: the mouse position when it has moved and is on
 * screen, otherwise "Idle.".
 */
using UnityEngine;
using System.IO;

/// <summary>
/// Logs position to file
/// </summary>
public class MovementLoger : MonoBehaviour
{
	private float _lastX;
	private float _lastY;

	private StreamWriter _sw;

	void Start ()
	{
		_lastX = _lastY = 0.0f;

		_sw = new StreamWriter("position_log.txt");
	}

	void Update ()
	{
		if(Input.mousePosition.x != _lastX || Input.mousePosition.y != _lastY) {
			// Zero coordinates count as off screen, so the left and bottom edges log Idle.
			if(Input.mousePosition.x > 0 && Input.mousePosition.y > 0 && Input.mousePosition.x <= Screen.width && Input.mousePosition.y <= Screen.height) {
				_lastX = Input.mousePosition.x;
				_lastY = Input.mousePosition.y;

				_sw.WriteLine("Position: " + _lastX + "; " + _lastY);
				return;
			}
		}
		_sw.WriteLine("Idle.");
	}

	void OnDestroy() {
		_sw.Close();
	}
}
