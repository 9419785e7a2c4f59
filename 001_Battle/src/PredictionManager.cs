/*
 * Draws the predicted path of a shot by running a copy of the ball through a separate physics
 * scene. Start turns off automatic 2D physics, so FixedUpdate steps the real scene by hand and
 * Predict steps the prediction scene many times within one call. CopyAllPegs, also reachable
 * through a static event, rebuilds an invisible copy of the peg layout there and pairs changing
 * pegs with their copies by id. UpdatePredictionPegs pushes real peg state onto those copies at
 * each simulated step, and dummy bounces place pooled indicators.
 */
using System;
using System.Collections.Generic;
using Battle.PegBehaviour;
using DG.Tweening;
using PeglinUtils;
using Relics;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(LineRenderer))]
public class PredictionManager : MonoBehaviour
{
    /// <summary>
    /// Number of simulated steps, and so of line points, per prediction; Initialize may double it.
    /// </summary>
    [SerializeField] private int _baseMaxIterations = 35;
    private int _maxIterations;
    [SerializeField] private GameObject BounceIndicatorPrefab;
    /// <summary>
    /// Extra distance added to the indicator's scale when pushing it off the contact point; see
    /// CreateBounceIndicator.
    /// </summary>
    [SerializeField] private float _additionalBounceOffset = 0.15f;
    
    /// <summary>
    /// Static so other code can ask for the layout copy to be rebuilt; only enabled instances are
    /// subscribed.
    /// </summary>
    public static Action RequestSimulationPegboardUpdate;

    private GameObject _pegLayout;
    private List<GameObject> _dummyPegs = new();
    private List<GameObject> _bounceIndicatorList = new();
    private GameObject _dummy;
    private LineRenderer _lineRenderer;

    private Scene _currentScene;
    private Scene _predictionScene;

    private PhysicsScene2D _currentPhysicsScene;
    private PhysicsScene2D _predictionPhysicsScene;
    
    private GameObject _pegBoard;
    private GameObject _fakePegboard;

    private ObjectPool _bounceIndicatorObjectPool;
    private int _bounceCount = 1;

    /// <summary>
    /// Keyed by the real peg with its copy as the value, so each real peg drives at most one copy.
    /// </summary>
    private Dictionary<IDummiableMovingPeg, IDummiableMovingPeg> _movingPegs = new();

    private Dictionary<IDummiableCollisionTogglePeg, IDummiableCollisionTogglePeg> _collisionTogglePegs = new();
    private Dictionary<IDummiableLayerChanger, IDummiableLayerChanger> _layerChangers = new();
    /// <summary>
    /// Simulation-driven objects in the latest layout copy; refilled on each copy.
    /// </summary>
    private List<IUpdateableBySimulation> _updateableSceneObjs = new();

    
    private void Start()
    {
        // Global setting: no 2D physics scene steps by itself from here until OnDestroy turns it
        // back on.
        Physics2D.autoSimulation = false;
        _currentScene = SceneManager.GetActiveScene();
        _currentPhysicsScene = _currentScene.GetPhysicsScene2D();

        var createSceneParameters = new CreateSceneParameters(LocalPhysicsMode.Physics2D);
        // A local physics mode gives this scene its own PhysicsScene2D, so its objects never
        // collide with the real scene's.
        _predictionScene = SceneManager.CreateScene("Prediction", createSceneParameters);
        _predictionPhysicsScene = _predictionScene.GetPhysicsScene2D();

        _lineRenderer = GetComponent<LineRenderer>();
        // Needs _pegBoard, which only Initialize sets; if it is still null here, a warning is
        // logged and no board copy is made.
        CreateFakePegboard();
        if (_bounceIndicatorObjectPool == null)
        {
            _bounceIndicatorObjectPool = gameObject.AddComponent<ObjectPool>();
            _bounceIndicatorObjectPool.CreatePool(10, BounceIndicatorPrefab);
        }

        // Kept so Update can scroll the line's texture while the line is visible.
        _scrollingMaterial = _lineRenderer.material;
    }

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps a disabled manager from rebuilding
        // the copy.
        RequestSimulationPegboardUpdate += CopyAllPegs;
    }

    private void OnDisable()
    {
        RequestSimulationPegboardUpdate -= CopyAllPegs;
    }

    public void Initialize(GameObject pegLayout, GameObject pegboard, RelicManager relicManager)
    {
        _pegLayout = pegLayout;
        _pegBoard = pegboard;
        _relicManager = relicManager;
        
        if (Application.isEditor)
        {
            // In the editor this relic is requested before its state is read below.
            relicManager.AttemptUseRelic(RelicEffect.LONGER_AIMER);
        }
        
        // With LONGER_AIMER active, 35 steps become 70 and the dummy may bounce twice instead of
        // once.
        _maxIterations = relicManager.RelicEffectActive(RelicEffect.LONGER_AIMER) 
            ? _baseMaxIterations * 2 
            : _baseMaxIterations;
        
        _bounceCount = relicManager.RelicEffectActive(RelicEffect.LONGER_AIMER) ? 2 : 1;
    }

    private void Update()
    {
        if (_lineRenderer.enabled && _scrollingMaterial != null)
        {
            // Repeat wraps time into [0, 1): at 2.3 seconds the offset is (-0.3, -0.3), so the
            // texture scrolls one full cycle per second.
            _scrollingMaterial.mainTextureOffset = -(Vector2.one * Mathf.Repeat(Time.time, 1));
        }
    }

    private void FixedUpdate()
    {
        if (_currentPhysicsScene.IsValid())
        {
            // Stands in for automatic simulation of the real scene, advancing one fixed step per
            // FixedUpdate.
            _currentPhysicsScene.Simulate(Time.fixedDeltaTime);
        }
    }

    public void CopyAllPegs()
    {
        // Old copies and their pairings go first, so the dictionaries never hold a destroyed copy.
        KillAllPegs();
        CopyChildren(_pegLayout.transform);
    }

    private void
        CopyChildren(Transform trans) //Cannot do effects like shaking so it is missing quite a few visual components
    {
        // Gathered before Instantiate, while only the existing real objects can be found.
        List<IDummiableMovingPeg> movingPegs = SceneUtils.Find<IDummiableMovingPeg>();
        List<IDummiableCollisionTogglePeg> collisionTogglePegs = 
            SceneUtils.Find<IDummiableCollisionTogglePeg>();
        List<IDummiableLayerChanger> layerChangers = 
            SceneUtils.Find<IDummiableLayerChanger>();
        GameObject newObject =
            Instantiate(trans.gameObject, trans.position, trans.rotation);
        
        foreach (NonDummyPegboardBehaviour comp in newObject.GetComponentsInChildren<NonDummyPegboardBehaviour>())
        {
            // Flags every copied behaviour of this kind as belonging to the prediction.
            comp.isDummy = true;
        }
        
        foreach (IDummiableMovingPeg m_peg in newObject.GetComponentsInChildren<IDummiableMovingPeg>())
        {
            // The first real object with the same GetId becomes the key; a copy with no match is
            // skipped with a warning.
            IDummiableMovingPeg parent = null;
            foreach (IDummiableMovingPeg peg in movingPegs)
            {
                if (peg.GetId() == m_peg.GetId())
                {
                    parent = peg;
                    break;
                }
            }

            if (parent == null)
            {
                Debug.LogWarning("Did not find parent game object for parametrized animation");
                continue;
            }
            // A real peg that is already paired keeps its first copy; a later copy stays unpaired
            // and is not given dummy status.
            if (!_movingPegs.ContainsKey(parent))
            {
                m_peg.SetDummyStatus(true);
                _movingPegs.Add(parent, m_peg);
            }
        }
        
        foreach (IDummiableCollisionTogglePeg c_peg in 
                 newObject.GetComponentsInChildren<IDummiableCollisionTogglePeg>())
        {
            IDummiableCollisionTogglePeg parent = null;
            foreach (IDummiableCollisionTogglePeg peg in collisionTogglePegs)
            {
                if (peg.GetId() == c_peg.GetId())
                {
                    parent = peg;
                    break;
                }
            }

            if (parent == null)
            {
                Debug.LogWarning("Did not find parent game object for parametrized " +
                                 "animation - Collision Toggles");
                continue;
            }
            if (!_collisionTogglePegs.ContainsKey(parent))
            {
                c_peg.SetDummyStatus(true);
                _collisionTogglePegs.Add(parent, c_peg);
            }
        }
        
        foreach (IDummiableLayerChanger l_obj 
                 in newObject.GetComponentsInChildren<IDummiableLayerChanger>())
        {
            IDummiableLayerChanger parent = null;
            foreach (IDummiableLayerChanger peg in layerChangers)
            {
                if (peg.GetId() == l_obj.GetId())
                {
                    parent = peg;
                    break;
                }
            }

            if (parent == null)
            {
                Debug.LogWarning("Did not find parent game object for parametrized " +
                                 "animation - Collision Toggles");
                continue;
            }
            if (!_layerChangers.ContainsKey(parent))
            {
                l_obj.SetDummyStatus(true);
                _layerChangers.Add(parent, l_obj);   
            }
        }

        _updateableSceneObjs.Clear();
        _updateableSceneObjs.AddRange(newObject.GetComponentsInChildren<IUpdateableBySimulation>());

        // Moved into the prediction scene so it collides only in _predictionPhysicsScene.
        SceneManager.MoveGameObjectToScene(newObject, _predictionScene);
        foreach (var childRenderer in newObject.GetComponentsInChildren<Renderer>(true))
        {
            // Tweens on a renderer are killed before it is destroyed, so none keep driving a
            // removed component.
            childRenderer.DOKill();
            Destroy(childRenderer);
        }
        // UI graphics are removed as well, so the copy is left with colliders and logic and draws
        // nothing.
        foreach (var graphic in newObject.GetComponentsInChildren<UnityEngine.UI.Graphic>(true))
        {
            Destroy(graphic);
        }
        // Tracked so KillAllPegs can destroy it.
        _dummyPegs.Add(newObject);
    }

    /// <summary>
    /// Multiplies the copy's x and y scale by the local scale of each ancestor of the original up
    /// to the root. For example, a copy at 1 under a parent of 2 inside a root of 0.5 ends at 1; z
    /// becomes 0 since only two components are passed.
    /// </summary>
    private void ApplyParentTransformationsRecursively(Transform copy, Transform original)
    {
        if (original.parent == null) return;

        copy.localScale = new Vector3(original.parent.localScale.x * copy.localScale.x,
            original.parent.localScale.y * copy.localScale.y);
        
        ApplyParentTransformationsRecursively(copy, original.parent);
    }

    public void CreateFakePegboard()
    {
        /*
         * This is really just being used to see if the predicted ball bounces hit any walls,
         * don't need it to do anything else cause it'll just be destroyed anyway
         */
        if (_pegBoard == null)
        {
            Debug.LogWarning("AimSim Could not be created, pegboard is null!");
            return;
        }
        
        // The whole board is copied, but only renderers on its direct children are hidden.
        _fakePegboard = Instantiate(_pegBoard.gameObject, _pegBoard.transform.position, _pegBoard.transform.rotation);

        foreach (Transform child in _fakePegboard.transform)
        {
            Renderer renderer = child.GetComponent<Renderer>();
            if (renderer) renderer.enabled = false;
        }
        
        SceneManager.MoveGameObjectToScene(_fakePegboard, _predictionScene);
    }

    public void KillAllPegs()
    {
        foreach (GameObject dummyPeg in _dummyPegs)
        {
            Destroy(dummyPeg);
        }
        _dummyPegs.Clear();
        _movingPegs.Clear();
        _collisionTogglePegs.Clear();
        _layerChangers.Clear();
    }

    public void 
        Predict(GameObject subject, Vector3 currentPosition, Vector3 force)
    {
        // Both scenes are only valid once Start has run.
        if (_currentPhysicsScene.IsValid() && _predictionPhysicsScene.IsValid())
        {
            // After the Destroy at the end of a call takes effect, the next call makes a fresh
            // copy of subject.
            if (_dummy == null)
            {
                _dummy = Instantiate(subject);
                SceneManager.MoveGameObjectToScene(_dummy, _predictionScene);
            }

            foreach (GameObject indicator in _bounceIndicatorList)
            {
                indicator.SetActive(false);
            }

            PachinkoBall ball = _dummy.GetComponent<PachinkoBall>();
            // The dummy is reset and flagged before any force is applied, so its collisions are
            // treated as prediction only.
            ball.InitializeMembers();
            ball.MaxBounceCount = _bounceCount;
            ball.IsDummy = true;
            ball.gameObject.transform.position = currentPosition;
            // Each dummy bounce places an indicator through CreateBounceIndicator.
            ball.OnPachinkoBallDummyBounce += CreateBounceIndicator;
            ball.SetRelicManager(_relicManager);

            IUpdateableBySimulation[] simulatedObjs = ball.GetComponentsInChildren<IUpdateableBySimulation>();
            
            var dummyRb = _dummy.GetComponent<Rigidbody2D>();
            dummyRb.simulated = true;
            dummyRb.gravityScale = ball.GravityScale;
            // The force is applied once; after that, each simulated step only integrates gravity
            // and collisions.
            dummyRb.AddForce(force);

            // Setting the count to 0 first drops the old points before sizing the line to one
            // point per step.
            _lineRenderer.positionCount = 0;
            _lineRenderer.positionCount = _maxIterations;
            // Stops early if the dummy is destroyed during the loop.
            for (var i = 0; i < _maxIterations && _dummy != null; i++)
            {
                // Each step runs the ball's behaviours, the layout objects, the peg sync, records
                // the position, then advances physics, so each point is the position before that
                // step's simulation.
                foreach (IUpdateableBySimulation simulatedObj in simulatedObjs)
                {
                    simulatedObj.DoUpdate(_predictionPhysicsScene);
                }

                foreach (IUpdateableBySimulation sceneObj in _updateableSceneObjs)
                {
                    sceneObj.DoUpdate(_predictionPhysicsScene);
                }
                
                UpdatePredictionPegs();

                // Once the dummy is inactive, every later point repeats the last one, so the line
                // ends where the ball stopped.
                if (_dummy.activeInHierarchy)
                {
                    _lineRenderer.SetPosition(i,
                        new Vector3(_dummy.transform.position.x, _dummy.transform.position.y, -1));
                }
                else if (i > 0)
                {
                    var prev = _lineRenderer.GetPosition(i - 1);
                    _lineRenderer.SetPosition(i, prev);
                }

                _predictionPhysicsScene.Simulate(Time.fixedDeltaTime);
            }

            if (_dummy != null)
            {
                Destroy(_dummy);
            }
        }
    }

    /// <summary>
    /// Copies position, scale, collision state and layer from each real object onto its paired
    /// copy; Predict calls this at every simulated step.
    /// </summary>
    private void UpdatePredictionPegs()
    {
        foreach (IDummiableMovingPeg realPeg in _movingPegs.Keys)
        {
            _movingPegs[realPeg].SetPosition(realPeg.GetPosition());
            _movingPegs[realPeg].SetScale(realPeg.GetScale());
        }

        foreach (IDummiableCollisionTogglePeg realPeg in _collisionTogglePegs.Keys)
        {
            _collisionTogglePegs[realPeg].SetCollisionEnabled(realPeg.GetCollisionEnabled());
        }

        foreach (IDummiableLayerChanger layerChanger in _layerChangers.Keys)
        {
            _layerChangers[layerChanger].SetLayer(layerChanger.GetLayer());
        }
    }

    public void SetLineRendererStatus(bool status)
    {
        _lineRenderer.enabled = status;
        // Turning the line off also hides every indicator; turning it on shows none until the next
        // prediction places them.
        if (!status)
        {
            foreach (GameObject indicator in _bounceIndicatorList)
            {
                indicator.SetActive(false);
            }
        }
    }

    private Material _scrollingMaterial;
    private RelicManager _relicManager;

    /// <summary>
    /// On firing, the preview is hidden and the simulation-driven layout copies are disabled.
    /// </summary>
    public void PlayerFired()
    {
        SetLineRendererStatus(false);
        foreach (IUpdateableBySimulation sceneObj in _updateableSceneObjs)
        {
            sceneObj.Disable();
        }
    }


    private void CreateBounceIndicator(Vector3 collisionPoint, Vector3 collisionOrbPosition)
    {
        GameObject indicator = _bounceIndicatorObjectPool.GetPooledObject();
        // Example: an indicator scale of 0.3 plus 0.15 gives 0.45, so the indicator lands 0.45 of
        // the contact-to-centre vector away from the contact point.
        float radius = indicator.transform.localScale.x + _additionalBounceOffset;
        
        indicator.transform.position = (collisionPoint) + ((collisionOrbPosition - collisionPoint) * (radius));
        indicator.SetActive(true);
        // The pool hands back the same objects again, so each is listed once for later hiding.
        if (!_bounceIndicatorList.Contains(indicator))
        {
            _bounceIndicatorList.Add(indicator);
        }
        
    }

    private void OnDestroy()
    {
        // Restores the global setting so scenes loaded after this one simulate automatically
        // again.
        Physics2D.autoSimulation = true;
        KillAllPegs();
    }
}
