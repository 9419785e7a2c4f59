/*
 * Sets the Animator's walkspeed parameter to the object's downward speed per frame, zeroing tiny
 * speeds and clamping the rest between minSpeed and maxSpeed with the sign kept.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ChangeAnimSpeedByVertSpeed : MonoBehaviour
{
    private Animator _animator;
    private void Start()
    {
        _animator = GetComponent<Animator>();
    }

    public float noMoveThreshold = 0.08f;
    public float minSpeed = 0.6f;
    public float maxSpeed = 2f;
    private float _prevY = float.MaxValue;
    void Update()
    {
        // The float.MaxValue start value makes the first frame only record the height, so no speed
        // comes from a missing previous position.
        if (_prevY > 100000f)
        {
            _prevY = transform.position.y;
            return;
        }

        // Positive when moving down; falling 0.05 units in 0.02 s gives 2.5, which is clamped to
        // 2.
        float speed = (_prevY - transform.position.y) / Time.deltaTime;

        if (Mathf.Abs(speed) < noMoveThreshold)
        {
            speed = 0;
        }
        else if (Mathf.Abs(speed) < minSpeed)
        {
            speed = minSpeed * Mathf.Sign(speed);
        }
        else if (Mathf.Abs(speed) > maxSpeed)
        {
            speed = maxSpeed * Mathf.Sign(speed);
        }
        _animator.SetFloat("walkspeed", speed);

        _prevY = transform.position.y;
    }
}
