/*
 * At Start, copies the inspector Bend and Bias vectors into the CurvedWorld controller on the same
 * object.
 */
using UnityEngine;
using VacuumShaders.CurvedWorld;
namespace FlyAngry
{
	public class CurvatureInitializer : MonoBehaviour
	{
		public Vector2 Bend;
		public Vector2 Bias;

		void Start()
		{
			// The controller must already be on this object, because the fields below are written
			// straight into it.
			CurvedWorld_Controller ctrl= GetComponent<CurvedWorld_Controller>();
			ctrl._V_CW_Bend_X = Bend.x;
			ctrl._V_CW_Bend_Y = Bend.y;
			ctrl._V_CW_Bias_X = Bias.x;
			ctrl._V_CW_Bias_Y = Bias.y;
		}
	}
}
