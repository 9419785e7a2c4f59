/*
 * Shows a scrolling aim indicator only while the parent PachinkoBall is aiming, hiding its
 * renderer otherwise and moving the indicator material's texture offset every frame.
 */
using UnityEngine;

public class AimProjector : MonoBehaviour {
    public float minLerp;
    public float maxLerp = 1.0f;
    [SerializeField] private Transform _projectionIndicator;
    private Renderer _renderer;
    private Material _scrollingMaterial;
    private PachinkoBall _ball;
    void Start() {
        _renderer = _projectionIndicator.gameObject.GetComponent<Renderer>();
        _scrollingMaterial = _renderer.material; 
        _ball = this.GetComponentInParent<PachinkoBall>();
        _renderer.enabled = false;
    }
    public void Initialize(LineRenderer lineRenderer) {
        _renderer = lineRenderer;
    }

    void Update() {
        if (_ball.IsAiming()) {
            // Mathf.Repeat wraps time into [0, maxLerp), so with maxLerp 1 at time 2.3 the offset
            // is (-0.3, -0.3), which scrolls diagonally and loops.
            _scrollingMaterial.mainTextureOffset = -(Vector2.one*(Mathf.Repeat(Time.time, maxLerp)));
            if (!_renderer.enabled) {
                _renderer.enabled = true;
            }
        }
        else {
            _renderer.enabled = false;
        }
    }
}
