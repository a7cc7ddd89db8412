/*
 * Each frame, mouse movement rotates the pivot, and a ray along this object's forward axis is
 * passed to CurvedUIInputModule, with the left button's state as the controller button.
 */
using UnityEngine;

namespace CurvedUI
{
    public class CUI_GunMovement : MonoBehaviour
    {
        [SerializeField] CurvedUISettings mySettings;

        private Vector3 lastMouse = new Vector3();
        [SerializeField] private float sensitivity = 0.1f;
        [SerializeField] private Transform pivot;

        private void Start()
        {
            // Seeding from the current position stops the first frame from reading a jump from the
            // origin.
            lastMouse = Input.mousePosition;
        }

        private void Update()
        {
            Vector3 delta = Input.mousePosition - lastMouse;
            lastMouse = Input.mousePosition;
            // Mouse y becomes negated pitch and x becomes yaw, so a delta of (10,5) at 0.1 adds
            // (-0.5,1,0) degrees.
            pivot.localEulerAngles += new Vector3(-delta.y, delta.x, 0) * sensitivity;

            Ray ray = new Ray(transform.position, transform.forward);
            CurvedUIInputModule.CustomControllerRay = ray;
            CurvedUIInputModule.CustomControllerButtonDown = Input.GetMouseButton(0);
        }
    }
}
