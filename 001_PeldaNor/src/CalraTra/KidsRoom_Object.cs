/*
 * Data component for a navigable room object: its area, the collider clicks are matched against,
 * the camera pose used as its waypoint, and the Index that orders waypoints.
 */
using System;
using UnityEngine;

namespace CalraTra
{
    public class KidsRoom_Object : MonoBehaviour
    {
        public KidsRoom_Area KidsRoomArea;
        public Collider Collider;
        public GameObject CameraView;
        public int Index;
    }
}
