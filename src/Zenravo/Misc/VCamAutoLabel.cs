/*
 * Declares an empty MonoBehaviour component that has no fields or callbacks.
 */
using Zenravo.Core;
using UnityEngine;

namespace Zenravo.Misc
{
    public class VCamAutoLabel : MonoBehaviour
    {
    }
}
