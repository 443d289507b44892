// Stand-in for the engine's Playables notifications: INotification, INotificationReceiver,
// Playable and PlayableGraph (only what a receiver needs to reach the director's resolver).
namespace UnityEngine.Playables
{
    /// <summary>A message sent by a playable (for example a timeline marker).</summary>
    public interface INotification
    {
        PropertyName id { get; }
    }

    /// <summary>A component that receives the notifications of the director on its GameObject.</summary>
    public interface INotificationReceiver
    {
        void OnNotify(Playable origin, INotification notification, object context);
    }

    /// <summary>Handle to the playable that sent a notification.</summary>
    public struct Playable
    {
        private readonly PlayableDirector _director;

        internal Playable(PlayableDirector director) { _director = director; }

        public PlayableGraph GetGraph() => new PlayableGraph(_director);
    }

    /// <summary>Handle to the graph a playable belongs to.</summary>
    public struct PlayableGraph
    {
        private readonly PlayableDirector _director;

        internal PlayableGraph(PlayableDirector director) { _director = director; }

        /// <summary>The table that resolves exposed references: the director that plays the graph.</summary>
        public IExposedPropertyTable GetResolver() => _director;
    }
}
