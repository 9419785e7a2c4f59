/*
 * Sets the Animator's OrbAccepted trigger each time DialogueSystemScenario raises OnOrbAccepted,
 * listening only while this component is enabled.
 */
using MoreMountains.Tools;
using LORVENEX.Scenarios;
using UnityEngine;

namespace Scenarios.DoodadInteractions
{
    public class UpdateAnimatorFromScenarioEvent : MonoBehaviour
    {
        private const string _orbAcceptedTrigger = "OrbAccepted";
        /// <summary>
        /// Hashed once and shared by all instances.
        /// </summary>
        private static readonly int Accepted = Animator.StringToHash("OrbAccepted");
        private Animator _animator;
        
        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }
        
        private void OnEnable ()
        {
            DialogueSystemScenario.OnOrbAccepted += OrbAccepted;
        }
        
        private void OnDisable ()
        {
            // The event is static, so a disabled object would keep receiving it unless it
            // unsubscribes.
            DialogueSystemScenario.OnOrbAccepted -= OrbAccepted;
        }

        private void OrbAccepted()
        {
            // Controllers without a trigger of this name are skipped.
            if (_animator.MMHasParameterOfType(_orbAcceptedTrigger,AnimatorControllerParameterType.Trigger))
                _animator.SetTrigger(Accepted);
        }
    }
}
