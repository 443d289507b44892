// Stand-in for TextMeshPro's TMP_Dropdown: a plain holder of the selected index.
using UnityEngine;

namespace TMPro
{
    public class TMP_Dropdown : MonoBehaviour
    {
        /// <summary>Index of the selected option; -1 while a placeholder dropdown has no choice.</summary>
        public int value { get; set; }
    }
}
