// Stand-in for the Cinemachine package (Cinemachine): the confiner only holds the shape the camera is
// kept inside; there is no camera rig.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineConfiner : MonoBehaviour
    {
        public Collider2D m_BoundingShape2D;
    }
}
