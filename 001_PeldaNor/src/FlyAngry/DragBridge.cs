/*
 * Turns UI drag events into per-call mouse position deltas raised through a Vector2 UnityEvent,
 * and signals when the drag ends. When Coiso is set, Start also replaces its own mesh and collider
 * with a generated sloped quad placed relative to Anchor.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace FlyAngry
{
	/// <summary>
	/// A concrete serializable subclass lets the generic UnityEvent be assigned in the inspector.
	/// </summary>
	[System.Serializable]
	public class MyVvector2Event : UnityEvent<Vector2>
	{
	}

	public class DragBridge : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public MyVvector2Event OnDragEvent;
		public UnityEvent OnDragEnd;

		private Vector2 _LastPos;

		public bool Coiso;
		public float Angle;
		public float Size;

		public Transform Anchor;


		void Start()
		{
			if (Coiso)
			{
				MeshFilter mesh = GetComponent<MeshFilter> ();
				MeshCollider col = GetComponent<MeshCollider> ();

				Vector3 aa = new Vector3 (0, 0, Size);
				// Pitching (0,0,Size) by Angle makes its y the rise between the quad's edges. For
				// example, Size 10 and Angle -30 give y = 5.
				aa = Quaternion.Euler (Angle, 0, 0) * aa;
				Debug.LogError ("V:" + aa);

				Mesh m = CreatePlaneMesh (aa.y);
				mesh.mesh = m;
				col.sharedMesh = m;

				// Places the quad Size units behind Anchor along z.
				transform.localPosition = new Vector3 (0, -aa.y*0, -Size) + Anchor.localPosition;
			}
		}

		private Mesh CreatePlaneMesh(float height)
		{
			Mesh m = new Mesh ();
			// The edge at z = +Size lies at y 0 and the edge at z = -Size lies at height, giving a
			// slope 2·Size wide.
			Vector3[] v = new Vector3[4]
			{
				new Vector3(Size, 0, Size),
				new Vector3(Size, height, -Size),
				new Vector3(-Size, 0, Size),
				new Vector3(-Size, height, -Size),
			};
			Vector2[] uv = new Vector2[4]
			{
				new Vector2(1,1),
				new Vector2(1,0),
				new Vector2(0,1),
				new Vector2(0,0)
			};

			// Two triangles share the diagonal between vertices 1 and 2.
			int[] tri = new int[6]
			{
				0, 1, 2, 2, 1, 3
			};

			m.vertices = v;
			m.uv = uv;
			m.triangles = tri;

			return m;
		}

		void Update()
		{

		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			// Uses screen-space mouse position rather than eventData, so deltas are in pixels.
			_LastPos = Input.mousePosition;
		}

		public void OnDrag(PointerEventData data)
		{
			Vector2	t = Input.mousePosition;
			// Delta since the previous OnDrag call, which is why _LastPos updates right after it.
			Vector2 d = t - _LastPos;

			_LastPos = t;

			Debug.LogError("c: " + t + "I: " + Input.mousePosition);
			

			if (OnDragEvent != null)
			{
				OnDragEvent.Invoke(d);
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (OnDragEnd != null)
			{
				OnDragEnd.Invoke();
			}
		}
	}
}
