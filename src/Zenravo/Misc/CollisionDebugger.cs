/*
 * Logs every 2D collision and trigger entry on this object to the Unity console, naming both
 * objects and passing the other as the log context.
 */
using UnityEngine;

namespace Zenravo.Misc
{
    public class CollisionDebugger : MonoBehaviour
    {
        private void OnCollisionEnter2D(Collision2D collision)
        {
            Debug.Log($"[COLLISION] {name} hit {collision.gameObject.name}", collision.gameObject);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            Debug.Log($"[TRIGGER] {name} overlapped {other.gameObject.name}", other.gameObject);
        }
    }
}
