/*
 * Drives the deck preview that sits beside the board. When the deck is shuffled, the plunger
 * parent drops, gets one preview sprite per shuffled orb stacked upward, and pulls back up. Each
 * time an orb is used, the top preview is popped, the stack rises by that sprite's height, and the
 * popped sprite moves and scales into the active-orb slot, replacing the previous one. Starting an
 * attack with a non-persisting orb, or discarding the orb, scales the active orb out and destroys
 * it. Static flags and delegates let other code see whether the shuffle or draw animation is still
 * running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// A "dumb" management class. Populates the View with the orbs from the shuffled deck.
/// All changes in the view are event-driven.
/// </summary>
public class DeckInfoManager : MonoBehaviour
{
    [SerializeField] private GameObject _displayObjectPrefab;
    [SerializeField] private Transform _topTransform;
    [SerializeField] private Transform _plungerTransform;
    [SerializeField] private Transform _currentOrbDisplayPos;
    [SerializeField] private DeckManager _deckManager;
    
    //this is where we grab the canvas from in order to populate it below the preview orbs
    [SerializeField] private Canvas _ballInfoCanvas;
    
    /// <summary>
    /// World Y that the plunger parent drops to before its preview sprites are rebuilt.
    /// </summary>
    public float plungeTargetY = -16f;
    public float plungeDropTime = 1f;
    public float plungePullTime = .8f;
    public float moveAndScaleActiveOrbTime = .6f;
    public float firedOrbScaleOutTime = .4f;

    /// <summary>
    /// Small upward nudge added to every preview sprite's centre while the stack is built.
    /// </summary>
    public float upcomingDisplayOrbFudgeFactor = .005f;

    [SerializeField] private Transform _plungerGraphic;

    /// <summary>
    /// Set true in Awake; nothing in this class clears it.
    /// </summary>
    public static bool available = false;
    public static bool animating = false;

    public static bool populatingDisplayOrb = false;

    private static float BALL_DRAW_ANIM_SHORTCUT = .1f; //in case ball fires before it has finished populating_display, this will start the animation early
    private static float ACTIVE_ORB_DISPLAY_HEIGHT = 0.85f;

    /// <summary>
    /// Per-orb depth used to place the plunger graphic below the stack, e.g. 8 orbs puts it at 8 *
    /// -0.875 = -7 below its start.
    /// </summary>
    private static float ORB_SPRITE_OFFSET = 0.875f;


    public delegate void OrbInfoEvent(GameObject ball);
    /// <summary>
    /// Each delegate starts as a no-op lambda, so invoking it with no subscribers does not throw a
    /// NullReferenceException.
    /// </summary>
    public static OrbInfoEvent onActiveOrbScaleStarted = ball => { };

    public delegate void DeckInfoAnim();
    public static DeckInfoAnim onActiveOrbScaleCompleted = () => { };

    public delegate void ShuffleAnim();
    public static ShuffleAnim onShuffleAnimComplete = () => { };

    private ObjectPoolerDict _ballWidgetPool;

    private Transform _plungerParent;

    /// <summary>
    /// Preview sprites for the remaining deck; the top of the stack is the next orb DrawNextOrb
    /// will pop.
    /// </summary>
    private Stack<GameObject> _displayOrbs;
    
    private GameObject _currentOrb;
    private GameObject _nextOrb;

    private Vector3 _startingPlungerGraphicPosition;

    private void Awake()
    {
        // The parent of the plunger transform is what actually moves and holds the preview
        // sprites.
        _plungerParent = _plungerTransform.parent;
        _startingPlungerGraphicPosition = _plungerGraphic.localPosition;
        available = true;
    }

    private void Start()
    {
        _displayOrbs = new Stack<GameObject>();
    }

    private void OnEnable()
    {
        // OnDisable destroys the pool's object, and Unity's null comparison then reports it as
        // null, so every re-enable builds a fresh pool.
        if (_ballWidgetPool == null)
        {
            GameObject poolObject = new GameObject();
            _ballWidgetPool = poolObject.AddComponent<ObjectPoolerDict>();
        }

        // Each subscription here has a matching removal in OnDisable, so static events never call
        // into a disabled manager.
        DeckManager.onBallUsed += DrawNextOrb;
        DeckManager.onDeckShuffled += StartShuffleAnimation;
        BattleController.OnAttackStarted += HandleAttackStarted;
        BattleController.onOrbAttackEnded += UpdatePersistentInfo;
        BattleController.OnOrbDiscarded += HandleOrbDiscarded;
    }

    private void OnDisable()
    {
        if (_ballWidgetPool != null)
        {
            Destroy(_ballWidgetPool.gameObject);
        }

        DeckManager.onBallUsed -= DrawNextOrb;
        DeckManager.onDeckShuffled -= StartShuffleAnimation;
        BattleController.OnAttackStarted -= HandleAttackStarted;
        BattleController.onOrbAttackEnded -= UpdatePersistentInfo;
        BattleController.OnOrbDiscarded -= HandleOrbDiscarded;
    }

    private void StartShuffleAnimation(int deckSize)
    {
        // Cleared only in ShuffleAnimComplete, after both the drop tween and the pull tween have
        // finished.
        animating = true;

        //tween up the plunger and boing back down, slowly populating stack with new balls
        _plungerParent.DOMoveY(plungeTargetY, plungeDropTime)
            .SetEase(Ease.InOutSine)
            .onComplete += PlungerPlungeComplete;
    }
    

    private void HandleAttackStarted()
    {
        // A negative persist level means the orb does not persist; a persisting orb stays on
        // display and UpdatePersistentInfo refreshes it instead.
        if(_currentOrb != null && BattleController.currentBallPersistLevel < 0)
        {
            _currentOrb.transform.DOScale(0f, firedOrbScaleOutTime).onComplete += DisableCurrentOrb;
        }
        
    }

    private void HandleOrbDiscarded()
    {
        if(_currentOrb != null)
        {
            _currentOrb.transform.DOKill(); //end in-progress ballDrawn animation
            // The scale-out runs at half speed, e.g. 0.2 s with the default 0.4 s.
            _currentOrb.transform.DOScale(0f, firedOrbScaleOutTime/2f).onComplete += DisableCurrentOrb;
        }
    }

    private void PlungerPlungeComplete()
    {
        
        // Previews from the previous shuffle are destroyed before the stack is rebuilt.
        foreach(var displayOrb in _displayOrbs)
        {
            Destroy(displayOrb);
        }
        _displayOrbs.Clear();

        var deckBalls = _deckManager.shuffledDeck.ToArray();
        // The stack is built upward from this bottom, e.g. 10 orbs gives 10 * -0.875 = -8.75.
        var lowestBallPos = deckBalls.Length * -ORB_SPRITE_OFFSET;

        _plungerGraphic.localPosition = new Vector3(_startingPlungerGraphicPosition.x,
            lowestBallPos + _startingPlungerGraphicPosition.y);

        // Iterating from the last index down pushes deckBalls[0] last, so DrawNextOrb pops it
        // first.
        for (var i = deckBalls.Length-1 ; i >= 0; i--)
        {
            GameObject ball = deckBalls[i];
            // CreatePreviewSprite subtracts this from z, so e.g. index 3 sits 0.03 lower in z than
            // index 0 and each sprite gets its own depth.
            GameObject previewSprite = CreatePreviewSprite(ball, i * .01f); //dumb math to overlap the ball widgets

            previewSprite.transform.parent = _plungerParent;

            float spriteHeight = previewSprite.GetComponent< SpriteRenderer>().bounds.size.y;

            // Centres each sprite half its height above the running bottom, e.g. bottom -8.75 and
            // height 0.875 gives -8.75 + 0.005 + 0.4375 = -8.3075, then the bottom moves to
            // -7.875.
            previewSprite.transform.localPosition = Vector3.up * (lowestBallPos + upcomingDisplayOrbFudgeFactor + spriteHeight * .5f);
            
            lowestBallPos += spriteHeight;
            _displayOrbs.Push(previewSprite);
        }
        
        // After the loop lowestBallPos is the stack's top in local space; subtracting it from
        // _topTransform's Y brings that top level with _topTransform when the parent is unscaled.
        _plungerParent.DOMoveY(_topTransform.position.y - lowestBallPos, plungePullTime)
            .SetEase(Ease.InOutSine).onComplete += ShuffleAnimComplete;
    }

    private void ShuffleAnimComplete()
    {
        animating = false;
        // animating is cleared before listeners run, so they already see the shuffle as finished.
        onShuffleAnimComplete();
    }
    
    private GameObject CreatePreviewSprite(GameObject ballPrefab, float zOffset = 0f)
    {
        GameObject previewSprite = Instantiate(_displayObjectPrefab);
        previewSprite.transform.position -= new Vector3(0, 0, zOffset);
        
        // Each preview is given its orb prefab, the shared widget pool and the info canvas.
        previewSprite.GetComponentInChildren<PeglinUI.OrbDisplay.UpcomingOrbDisplay>().Initialize(ballPrefab, _ballWidgetPool, _ballInfoCanvas);

        return previewSprite;
    }

    private void UpdatePersistentInfo(int persistLevel)
    {
        if (_currentOrb != null)
        {
            _currentOrb.GetComponentInChildren<PeglinUI.OrbDisplay.UpcomingOrbDisplay>().UpdatePersistentOrb(persistLevel);
        }
    }


    private void DrawNextOrb(GameObject ball)
    {

        // Stays true until EndCurrentOrbScale has swapped in the new active orb.
        populatingDisplayOrb = true;
        
        // Stack.Pop throws InvalidOperationException when the stack is empty, so a shuffle must
        // have filled it first.
        _nextOrb = _displayOrbs.Pop();
        float spriteHeight = _nextOrb.GetComponent<SpriteRenderer>().bounds.size.y;
        
        // Raising the stack by the popped sprite's height moves the next preview into the top
        // spot; the tween ends BALL_DRAW_ANIM_SHORTCUT (0.1 s) before the battle's draw time.
        _plungerParent.DOMoveY(_plungerParent.position.y + spriteHeight, BattleController.BALL_DRAW_ANIM_TIME - BALL_DRAW_ANIM_SHORTCUT)
            .SetEase(Ease.InOutSine)
            .onComplete += BallDrawFinished;
    }

    private void BallDrawFinished()
    {
        if (_nextOrb != null)
        {
            // Listeners hear about the new active orb before its move and scale tweens start.
            onActiveOrbScaleStarted(_nextOrb);
            
            var orbDisplay = _nextOrb.GetComponentInChildren<PeglinUI.OrbDisplay.UpcomingOrbDisplay>();
            orbDisplay.StartTextCanvasFade(moveAndScaleActiveOrbTime * .5f);
            orbDisplay.PreSetActive();
            // The move and the scale share one duration, and only the scale tween's completion
            // hands control to EndCurrentOrbScale.
            _nextOrb.transform.DOMove(_currentOrbDisplayPos.transform.position, moveAndScaleActiveOrbTime);
            _nextOrb.transform.DOScale(Vector3.one * ACTIVE_ORB_DISPLAY_HEIGHT, moveAndScaleActiveOrbTime).onComplete += EndCurrentOrbScale;
        }
        
    }

    private void EndCurrentOrbScale()
    {
        if (_currentOrb != null)
        {
            // Killing the old orb's tweens without completing them stops a pending scale-out from
            // later running DisableCurrentOrb against the orb that is about to become current.
            _currentOrb.transform.DOKill(); //end in-progress active_orb scaling animation
            Destroy(_currentOrb);
            _currentOrb = null;
        }

        _currentOrb = _nextOrb;
        _currentOrb.GetComponentInChildren<PeglinUI.OrbDisplay.UpcomingOrbDisplay>().SetActive();
        _currentOrb.GetComponentInChildren<Animator>().speed = 1f; //nasty, nasty way to start animations by updating the animation speed. Noticable when a ball is persisted
        onActiveOrbScaleCompleted();
        populatingDisplayOrb = false;
    }

    private void DisableCurrentOrb()
    {
        // Runs on completion of the scale-out tweens; stopping the Animator and killing tweens
        // comes before the destroy.
        _currentOrb.GetComponentInChildren<Animator>().speed = 0f;
        _currentOrb.transform.DOKill(); //end in-progress ball rolling animation
        Destroy(_currentOrb);
        _currentOrb = null;
    }
}
