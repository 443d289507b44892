/*
 * Groups the audio configs for an agent's footsteps, jump, landing, dialogue and clone ability
 * into one asset made from the editor menu.
 */
using Zenravo.Audio;
using UnityEngine;

[CreateAssetMenu(fileName = "NewAgentAudioConfig", menuName = "Zenravo/Audio/Agent Audio Config")]
public class AgentAudioConfigSO : ScriptableObject
{
    [Header("Movement")]
    public AudioConfigSO footsteps;
    public AudioConfigSO jump;
    public AudioConfigSO land;

    [Header("Dialogue")]
    public AudioConfigSO dialogue;

    [Header("Ability")]
    public AudioConfigSO cloneAbility;
}
