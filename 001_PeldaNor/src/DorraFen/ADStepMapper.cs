/*
 * Holds an inspector-assigned array of step parent objects; it has no behaviour.
 */
namespace DorraFen
{
    using UnityEngine;

    public class ADStepMapper : MonoBehaviour
    {
        public GameObject[] StepParents;
    }
}
