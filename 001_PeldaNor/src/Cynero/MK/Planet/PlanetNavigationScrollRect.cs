using UnityEngine.UI;

namespace Cynero.MK.Planet
{
    /// <summary>
    /// The invisible drag area over the globe; CameraController turns its velocity into geo movement.
    /// </summary>
    public class PlanetNavigationScrollRect : ScrollRect
    {
    }
}
