// Stand-in for the engine's PlayableDirector: plays a TimelineAsset on game time and sends each
// marker it passes to the INotificationReceiver components on its GameObject.
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing,
    }

    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        public TimelineAsset playableAsset;

        public PlayState state { get; private set; } = PlayState.Paused;

        /// <summary>Markers after this time are still to come.</summary>
        private double _notifiedUpTo = -1;
        private readonly Dictionary<PropertyName, Object> _references = new Dictionary<PropertyName, Object>();

        /// <summary>Current time in seconds.</summary>
        public double time { get; private set; }

        /// <summary>Restarts from 0 and plays.</summary>
        public void Play()
        {
            time = 0;
            _notifiedUpTo = -1;
            state = PlayState.Playing;
        }

        public void SetReferenceValue(PropertyName id, Object value)
        {
            _references[id] = value;
        }

        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            idValid = _references.TryGetValue(id, out Object value);
            return value;
        }

        private void Update()
        {
            if (state != PlayState.Playing) return;

            double from = _notifiedUpTo;
            double to = time + Time.deltaTime;
            time = to;
            _notifiedUpTo = to;

            double end = 0;
            if (playableAsset != null)
            {
                end = playableAsset.duration;
                foreach (Marker marker in playableAsset.markerTrack.GetMarkers())
                {
                    if (marker.time > end) end = marker.time;
                    if (marker.time > from && marker.time <= to && marker is INotification notification)
                    {
                        Notify(notification);
                        // A receiver that restarted the director ends this pass.
                        if (time != to) return;
                    }
                }
            }

            if (time >= end)
            {
                time = end;
                state = PlayState.Paused;
            }
        }

        private void Notify(INotification notification)
        {
            var origin = new Playable(this);
            foreach (INotificationReceiver receiver in GetComponents<INotificationReceiver>())
            {
                // Skip a receiver destroyed by an earlier one.
                if (receiver is Object receiverObject && receiverObject == null) continue;
                receiver.OnNotify(origin, notification, null);
            }
        }
    }
}
