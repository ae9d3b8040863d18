/*
 * Declares a concrete, empty subclass of Vuforia's BackgroundPlaneAbstractBehaviour.
 */
using UnityEngine;

namespace Vuforia
{
	public class BackgroundPlaneBehaviour : BackgroundPlaneAbstractBehaviour { }
}
