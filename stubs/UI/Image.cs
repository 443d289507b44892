// Stand-in for Unity UI's Image: a plain holder of a sprite and a tint colour.

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
