/*
 * A scene singleton that shows the clone tutorial object on request. Instance is set in each
 * Awake, so the latest one to wake wins.
 */
using UnityEngine;

namespace Zenravo.Core
{
    public class TutorialManager : MonoBehaviour
    {
        [Header("Tutorials")]
        [SerializeField] private GameObject _cloneTutorial;

        public static TutorialManager Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        public void TriggerCloneTutorial()
        {
            _cloneTutorial.SetActive(true);
        }
    }
}
