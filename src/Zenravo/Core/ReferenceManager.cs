using UnityEngine;
using Zenravo.Player;

namespace Zenravo.Core
{
    /// <summary>
    /// Scene registry of the player's components. Runs before default scripts so they can
    /// register in their own Awake.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class ReferenceManager : MonoBehaviour
    {
        public static ReferenceManager Instance { get; private set; }

        public PlayerInteraction PlayerInteraction { get; private set; }
        public PlayerInputHandler PlayerInputHandler { get; private set; }
        public AgentSoundSource PlayerSoundSource { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        public void RegisterPlayer(PlayerInteraction player)
        {
            PlayerInteraction = player;
        }

        public void RegisterInputHandler(PlayerInputHandler inputHandler)
        {
            PlayerInputHandler = inputHandler;
        }

        public void RegisterPlayerAudio(AgentSoundSource soundSource)
        {
            PlayerSoundSource = soundSource;
        }
    }
}
