using UnityEngine;

namespace CurvedUI
{
    /// <summary>
    /// Settings of a curved canvas; CUI_GunMovement keeps a reference to it.
    /// </summary>
    public class CurvedUISettings : MonoBehaviour
    {
    }
}
