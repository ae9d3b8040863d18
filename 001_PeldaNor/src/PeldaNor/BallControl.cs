/*
 * Lets the player drag a physics ball with the pointer through a spring joint. While nothing is
 * pressed, it instead tilts global 2D gravity to follow the device accelerometer.
 */
using UnityEngine;

namespace PeldaNor
{
	public class BallControl : MonoBehaviour
	{
	    private Rigidbody2D     m_Rigidbody;
	    private Vector2         m_Gravity;
	    private SpringJoint2D   m_SpringJoint;

	    private void Start()
	    {
	        m_Rigidbody = GetComponent<Rigidbody2D>();
			m_SpringJoint = gameObject.GetComponent<SpringJoint2D>();
			m_SpringJoint.enableCollision = true;

	        // A single sideways push when the ball spawns.
	        m_Rigidbody.AddForceAtPosition(new Vector2(234, 0), transform.position);

	        m_Gravity = new Vector2();
			m_SpringJoint.enabled = false;
	    }

	    private void Update()
	    {
			// While the button is up, the joint is released. Physics2D.gravity is global, so
			// tilting it moves every 2D body in the scene, not just this ball.
			if (!Input.GetMouseButton(0))
			{
				m_SpringJoint.enabled = false;
				m_Gravity.x = 9.8f * Input.acceleration.x;
				m_Gravity.y = 9.8f * Input.acceleration.y;
				Physics2D.gravity = m_Gravity;
				return;
			}

			if (m_SpringJoint.enabled == false)
			{
				// A raycast with a zero direction only finds the collider under the pointer. The
				// joint is enabled only if that collider is this ball, so presses elsewhere do not
				// grab it.
				RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
				if (hit && hit.transform == transform)
					m_SpringJoint.enabled = true;
			}

	        if (m_SpringJoint.enabled)
	        {
	            // A short target distance with a damping ratio of 1 pulls the ball onto the
	            // pointer without springing past it.
	            m_SpringJoint.distance = 0.05f;
	            m_SpringJoint.dampingRatio = 1f;
	            m_SpringJoint.connectedAnchor = Camera.main.ScreenToWorldPoint(Input.mousePosition);
	        }
	    }
	}
}
