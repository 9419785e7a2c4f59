/*
 * Lets the boss eat a nearby FodderEnemy instead of walking, and turns its melee attack into
 * pulling the player into its mouth. Each action starts the mouth-open trigger and then runs timed
 * coroutines in parallel. One shows an exclamation emote, one moves the victim to the SpriteMask's
 * position, and one waits for the mouth animation. The waiting coroutines poll and then reset the
 * shared _animationHasFinished flag, so each animation completion satisfies exactly one wait.
 * While eating, CurrentlyActing stays true until the close-mouth wait ends.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Battle.Enemies
{
  public class DemonWallBossWalkEnemy : WalkEnemy
  {
    [Header("Demon Wall Boss Properties")]
    [Tooltip("Don't eat enemies further than this, move closer first.")]
    [SerializeField] private float _enemyEatDistance = 2f;
    [SerializeField] private float _enemyCanvasFadeTime = 0.5f;
    [SerializeField] private float _emoteDisplayDelay = 0.3f;
    [SerializeField] private float _enemyEmoteTime = 1.2f;
    [SerializeField] private float _timeFromEmoteStartToFlip = 0.65f;
    [SerializeField] private float _peglinStartWalkDelay = 0.25f;
    [SerializeField] private float _peglinWalkIntoMouthTime = 0.85f;

    private static readonly int OpenMouth = Animator.StringToHash("open_mouth");
    private static readonly int CloseMouth = Animator.StringToHash("close_mouth");
    private static readonly int Moving = Animator.StringToHash("moving");

    /// <summary>
    /// The mask's position is the mouth point that victims are moved to.
    /// </summary>
    private SpriteMask _spriteMask;

    protected override void Awake()
    {
      base.Awake();
      // Searched in child objects; both eating and the melee attack read its position.
      _spriteMask = GetComponentInChildren<SpriteMask>();
    }

    public override bool Move(Vector3 position, int slotIndex = -1)
    {
      // Scans every FodderEnemy in the scene on each Move call.
      var fodderEnemies = FindObjectsOfType<FodderEnemy>();
      FodderEnemy closestEnemy = null;
      var closestDistance = float.MaxValue;

      if (fodderEnemies != null && fodderEnemies.Length > 0)
      {
        foreach (var enemy in fodderEnemies)
        {
          var distance = Mathf.Abs(enemy.transform.position.x - transform.position.x);

          // Strict < keeps the first of any tied enemies. With distance 2 and fodder at 1.5, 0.5
          // and 3, the one at 0.5 is chosen and the one at 3 is ignored.
          if (distance <= _enemyEatDistance && distance < closestDistance)
          {
            closestDistance = distance;
            closestEnemy = enemy;
          }
        }
      }

      if (closestEnemy != null)
      {
        CurrentlyActing = true;

        closestEnemy.FadeOutCanvas(_enemyCanvasFadeTime);

        var emoter = closestEnemy.GetComponent<Emoter>();

        _anim.SetTrigger(OpenMouth);

        // These run in parallel: with defaults the emote appears at 0.3 s and eating starts at
        // 0.65 + 1 = 1.65 s.
        StartCoroutine(WaitAndDisplayEmote(emoter));
        StartCoroutine(WaitAndFlipEnemy(closestEnemy, emoter._emoteText));
        StartCoroutine(WaitForOpenMouth());

        // On the eating path this returns false instead of base.Move's result.
        return false;
      }
      else
      {
        return base.Move(position, slotIndex);
      }
    }

    protected override IEnumerator MeleeAttack()
    {
      CurrentlyActing = true;

      // Assumes a PlayerHealthController exists in the scene.
      var playerHealthController = FindObjectOfType<PlayerHealthController>();
      var playerAnimator = playerHealthController.GetComponent<Animator>();
      var emoter = playerHealthController.GetComponent<Emoter>();

      _anim.SetTrigger(OpenMouth);

      StartCoroutine(WaitAndDisplayEmote(emoter));
      StartCoroutine(PeglinStartRunning(playerAnimator));
      // Consumes the open-mouth completion before the final delay.
      yield return StartCoroutine(WaitForOpenMouth());

      // With defaults this waits 0.85 − 0.25 = 0.6 s after the mouth has opened.
      yield return new WaitForSeconds(_peglinWalkIntoMouthTime - _peglinStartWalkDelay); // Give Peglin time to run towards the wall before killing him

      // A flat 2000 unblockable damage.
      playerHealthController.DealUnblockableDamage(2000f, false);

      _anim.SetTrigger(CloseMouth);
    }

    private IEnumerator PeglinStartRunning(Animator playerAnimator)
    {
      yield return new WaitForSeconds(_peglinStartWalkDelay);

      // Negating x mirrors the player so it faces the wall.
      var scale = playerAnimator.transform.localScale;
      scale.x *= -1;
      playerAnimator.transform.localScale = scale;

      playerAnimator.SetBool(Moving, true);

      var canvas = playerAnimator.GetComponentInChildren<Canvas>();

      if (canvas != null)
      {
        // The child canvas is mirrored back so its contents are not shown reversed under the
        // flipped parent.
        scale = canvas.transform.localScale;
        scale.x *= -1;
        canvas.transform.localScale = scale;
      }

      // Ease.InBack pulls slightly backward before accelerating into the mouth.
      playerAnimator.transform.DOMoveX(_spriteMask.transform.position.x, _peglinWalkIntoMouthTime)
        .SetEase(Ease.InBack);
    }

    private IEnumerator WaitAndDisplayEmote(Emoter emoter)
    {
      yield return new WaitForSeconds(_emoteDisplayDelay);
      emoter.ShowEmote(Emoter.Emote.EXCLAMATION, _enemyEmoteTime);
    }

    private IEnumerator WaitAndFlipEnemy(FodderEnemy fodderEnemy, TMP_Text emoteText)
    {
      yield return new WaitForSeconds(_timeFromEmoteStartToFlip);

      yield return new WaitForSeconds(1f);

      StartCoroutine(EatFodderEnemy(fodderEnemy));
    }

    private IEnumerator WaitForOpenMouth()
    {
      // Polls once per frame until the animation reports completion.
      while (!_animationHasFinished)
        yield return null;

      _animationHasFinished = false;
    }

    private IEnumerator EatFodderEnemy(FodderEnemy enemy)
    {
      // ForceMoveToPoint returns the travel time, which is used as the wait.
      var timeToMove = enemy.ForceMoveToPoint(_spriteMask.transform.position);

      yield return new WaitForSeconds(timeToMove);

      // The enemy is unregistered from the manager before its object is destroyed.
      _enemyManager.RemoveEnemy(enemy);

      Destroy(enemy.gameObject);

      _anim.SetTrigger(CloseMouth);

      StartCoroutine(WaitForCloseMouth());
    }

    private IEnumerator WaitForCloseMouth()
    {
      while (!_animationHasFinished)
        yield return null;

      _animationHasFinished = false;
      // Ends the eating action only after the mouth has closed.
      CurrentlyActing = false;
    }
  }
}
