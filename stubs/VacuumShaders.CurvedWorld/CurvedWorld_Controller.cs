// Stand-in for VacuumShaders Curved World: the controller component holding the bend and bias the world shaders read.
using UnityEngine;

namespace VacuumShaders.CurvedWorld
{
    public partial class CurvedWorld_Controller : MonoBehaviour
    {
        public float _V_CW_Bend_X;
        public float _V_CW_Bend_Y;
        public float _V_CW_Bias_X;
        public float _V_CW_Bias_Y;
    }
}
