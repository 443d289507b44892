/*
 * Asset wrapping one FMOD event reference, so sound sources and event channels can share the same
 * audio choice; the reference is set only through serialization.
 */
using UnityEngine;
using FMODUnity;

namespace Zenravo.Audio
{
    [CreateAssetMenu(fileName = "NewAudioConfig", menuName = "Zenravo/Audio/Audio Config")]
    public class AudioConfigSO : ScriptableObject
    {
        [field: SerializeField] 
        public EventReference EventReference { get; private set; }
    }
}
