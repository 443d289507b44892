// Stand-in for Unity's Timeline package: a timeline asset holding one marker track of timed markers.
using System.Collections.Generic;

namespace UnityEngine.Timeline
{
    /// <summary>A point in time on a track; subclasses that also implement INotification are sent
    /// to the receivers when the director passes them.</summary>
    public abstract class Marker : ScriptableObject
    {
        public double time { get; set; }
    }

    /// <summary>A track of markers kept in time order (equal times keep their creation order).</summary>
    public class MarkerTrack
    {
        private readonly List<Marker> _markers = new List<Marker>();

        public T CreateMarker<T>(double time) where T : Marker, new()
        {
            T marker = ScriptableObject.CreateInstance<T>();
            marker.time = time;
            int index = _markers.Count;
            while (index > 0 && _markers[index - 1].time > time) index--;
            _markers.Insert(index, marker);
            return marker;
        }

        /// <summary>The markers in time order.</summary>
        public IEnumerable<Marker> GetMarkers() => _markers.ToArray();
    }

    public class TimelineAsset : ScriptableObject
    {
        /// <summary>Length in seconds; the director plays at least to the last marker.</summary>
        public double duration;

        public MarkerTrack markerTrack { get; } = new MarkerTrack();
    }
}
