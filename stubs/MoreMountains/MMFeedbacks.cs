// Stand-in for MoreMountains.Feedbacks' MMFeedbacks: a component whose feedback chain is played on demand; it counts plays.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMFeedbacks : MonoBehaviour
    {
        /// <summary>How many times the feedbacks were played (there are no effects to run here).</summary>
        internal int PlayCount { get; private set; }

        public void PlayFeedbacks()
        {
            if (!isActiveAndEnabled) return;
            PlayCount++;
        }
    }
}
