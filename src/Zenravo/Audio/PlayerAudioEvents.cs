namespace Zenravo.Audio
{
    /// <summary>
    /// Event type numbers passed to AgentSoundSource.DialogueEvent.
    /// </summary>
    public static class PlayerAudioEvents
    {
        public const int DialogueAppear = 0;
        public const int DialogueDisappear = 1;
    }
}
