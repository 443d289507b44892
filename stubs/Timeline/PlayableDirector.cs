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

        private double _time;
        /// <summary>Markers after the time (and at it, when it was set directly) are still to come.</summary>
        private double _notifiedUpTo;
        private bool _includeNotifiedUpTo = true;
        private readonly Dictionary<PropertyName, Object> _references = new Dictionary<PropertyName, Object>();

        /// <summary>Current time in seconds. Setting it jumps there: markers before it are skipped,
        /// markers at it fire on the next update.</summary>
        public double time
        {
            get => _time;
            set
            {
                _time = value;
                _notifiedUpTo = value;
                _includeNotifiedUpTo = true;
            }
        }

        /// <summary>Restarts from 0 and plays.</summary>
        public void Play()
        {
            time = 0;
            state = PlayState.Playing;
        }

        /// <summary>Stops and rewinds to 0.</summary>
        public void Stop()
        {
            state = PlayState.Paused;
            time = 0;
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
            bool includeFrom = _includeNotifiedUpTo;
            double to = _time + Time.deltaTime;
            _time = to;
            _notifiedUpTo = to;
            _includeNotifiedUpTo = false;

            double end = 0;
            if (playableAsset != null)
            {
                end = playableAsset.duration;
                foreach (Marker marker in playableAsset.markerTrack.GetMarkers())
                {
                    if (marker.time > end) end = marker.time;
                    bool passed = (marker.time > from || (includeFrom && marker.time == from)) && marker.time <= to;
                    if (passed && marker is INotification notification)
                    {
                        Notify(notification);
                        // A receiver that stopped, restarted or moved the director ends this pass.
                        if (state != PlayState.Playing || _time != to) return;
                    }
                }
            }

            if (_time >= end)
            {
                _time = end;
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
