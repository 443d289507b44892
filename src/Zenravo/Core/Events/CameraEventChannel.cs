/*
 * Points a Cinemachine camera's tracking target at the given agent, then notifies subscribers with
 * both. Target is read, changed and assigned back as a whole.
 */
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;

namespace Zenravo.Core.Events
{
    [CreateAssetMenu(menuName = "Zenravo/Events/Camera Event Channel")]
    public class CameraEventChannel : ScriptableObject
    {
        public UnityAction<CinemachineCamera, GameObject> OnEventRaised;

        public void Raise(CinemachineCamera camera, GameObject agent)
        {
            var target = camera.Target;
            target.TrackingTarget = agent.transform;
            
            camera.Target = target;

            OnEventRaised?.Invoke(camera, agent);
        }
    }
}
