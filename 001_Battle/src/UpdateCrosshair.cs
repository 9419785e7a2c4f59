using UnityEngine;

public class UpdateCrosshair : MonoBehaviour
{
    private PachinkoBall _fireball;
    private float _initialDistance = 2.5f;

    private SpriteRenderer _renderer;

    // Start is called before the first frame update
    void Start()
    {
        // Stored but never read.
        _initialDistance = this.transform.localPosition.x;
        _fireball = this.transform.parent.GetComponent<PachinkoBall>();
        _renderer = this.GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        // Visible only while the parent PachinkoBall is aiming; this needs a PachinkoBall on the
        // direct parent.
        if (_fireball.IsAiming())
        {
            _renderer.enabled = true;
        }
        else
        {
            _renderer.enabled = false;
        }
    }
}
