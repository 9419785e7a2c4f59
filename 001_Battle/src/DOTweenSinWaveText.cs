/*
 * Makes each character of a child TextMeshPro text bob between its rest offset and sinBounds in an
 * endless yoyo. One character starts every charDelay seconds, so the motion ripples along the
 * line. Awake builds the DOTween text animator and starts the coroutine, and RestartCoroutine
 * rebuilds everything from the current text.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UI;
using UnityEngine;

public class DOTweenSinWaveText : MonoBehaviour
{
    public Vector3 sinBounds = new(0, 1, 0);
    public float moveTime = .5f;
    public float charDelay = .25f;
    Vector3 highPoint = Vector3.up;
    Vector3 regularPoint = Vector3.zero;
    private DOTweenTMPAnimator _animator;
    private TMP_Text _text;
    private List<Sequence> _sequences;
    void Awake()
    {
        _sequences = new List<Sequence>();

        regularPoint = Vector3.zero;
        // sinBounds is read only here, so changing it later does not move the tween targets.
        highPoint = sinBounds;

        _text = GetComponentInChildren<TMP_Text>();
        _animator = new DOTweenTMPAnimator(_text);
        RestartCoroutine();
    }

    public void RestartCoroutine()
    {
        if (_animator == null)
        {
            return;
        }
        // The old coroutine is stopped and the old sequences are killed first, so two sets of
        // tweens never drive the same characters.
        StopAllCoroutines();
        
        _animator.Refresh();
        // kill existing sequences
        foreach (var sequence in _sequences)
        {
            sequence.Kill(false);
        }
        _sequences.Clear();

        StartCoroutine(SetupTextSequences());

    }

    IEnumerator SetupTextSequences()
    {
        for (int i = 0; i < _text.text.Length; i++)
        {
            Sequence charSequence = DOTween.Sequence();
            // Tweens character i's offset to highPoint over moveTime. With -1 loops and Yoyo, the
            // sequence goes back and forth forever.
            charSequence.Append(_animator.DOOffsetChar(i, highPoint, moveTime));
            charSequence.SetLoops(-1, LoopType.Yoyo);
            charSequence.Play();
            _sequences.Add(charSequence);

            // With charDelay 0.25, the fifth character starts 1 second after the first.
            yield return new WaitForSeconds(charDelay);
        }
    }

    void OnDestroy()
    {
        // The loops are infinite, so they end with the text.
        foreach (var sequence in _sequences)
        {
            sequence.Kill(false);
        }
    }
}
