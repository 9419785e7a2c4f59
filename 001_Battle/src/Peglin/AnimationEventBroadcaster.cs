/*
 * Relays two public methods to the OnAnimationAction and OnAnimationFinished delegates, which
 * start as no-op lambdas so invoking needs no subscriber.
 */
using System;
using UnityEngine;

namespace Peglin {
    public class AnimationEventBroadcaster : MonoBehaviour {
        public Action OnAnimationFinished = () => { };
        public Action OnAnimationAction = () => { };

        public void AnimationAction() {
            OnAnimationAction?.Invoke();
        }
        public void AnimationFinished() {
            OnAnimationFinished?.Invoke();
        }
    }
}
