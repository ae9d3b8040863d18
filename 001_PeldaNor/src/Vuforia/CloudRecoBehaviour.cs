using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// Empty concrete subclasses so these behaviours can be added to game objects.
    /// </summary>
    public class CloudRecoBehaviour : CloudRecoAbstractBehaviour
    {
    }

/// <summary>
/// The cylinder target represents a target in the shape of a cylinder, e.g. a can of soda or a
/// water bottle.
/// </summary>
    public class CylinderTargetBehaviour : CylinderTargetAbstractBehaviour
    {
	
    }
}
