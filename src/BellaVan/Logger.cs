/*
 * Writes one debug line as "tag: message" through Debug.Log.
 */
using UnityEngine;

namespace BellaVan {
    internal class Logger {
        public static void DebugLog(string tag, string message) {
            Debug.Log(tag + ": " + message);
        }
    }
}
