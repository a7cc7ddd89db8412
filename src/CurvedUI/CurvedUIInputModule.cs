using UnityEngine;

namespace CurvedUI
{
    /// <summary>
    /// Takes the pointer from a custom controller: its ray and whether its button is down.
    /// </summary>
    public class CurvedUIInputModule : MonoBehaviour
    {
        public static Ray CustomControllerRay { get; set; }
        public static bool CustomControllerButtonDown { get; set; }
    }
}
