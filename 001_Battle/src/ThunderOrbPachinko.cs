/*
 * When a real ball collides with a peg, chains up to numZaps lightning jumps to nearby pegs,
 * activating each one. The chain is drawn with a line that fades out over zapFadeTime. _hitPegs
 * holds only the current chain and is emptied after each collision.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ThunderOrbPachinko : MonoBehaviour
{
    public int numZaps = 1;
    public float zapDistance = 2f;
    public float zapFadeTime = 0.2f;
    public LineRenderer _line;
    
    private List<Peg> _hitPegs = new List<Peg>();
    private PachinkoBall _pachinkoBall;

    private void Awake()
    {
        _pachinkoBall = GetComponent<PachinkoBall>();
    }

    private void Start()
    {
        _hitPegs.Clear();
        _line.enabled = false;
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if (_pachinkoBall.IsDummy)
        {
            return;
        }
        Peg peg = other.collider.GetComponent<Peg>();
        if (peg != null)
        {
            // The struck peg is skipped if it is a LongPeg already hit.
            if (peg as LongPeg && (peg as LongPeg).hit || _hitPegs.Contains(peg))
            {
                return;
            }

            _hitPegs.Add(peg);
            Peg currentPeg = peg;
            List<Vector3> lineRendererZaps = new List<Vector3>();
            // Each jump searches a circle of zapDistance around the last peg reached and picks the
            // eligible peg nearest the ball, not the nearest to that peg; if none is found, the
            // chain stops early.
            for (int _ = 0; _ < numZaps; _++)
            {
                Collider2D[] overlappingPegs =
                    Physics2D.OverlapCircleAll(currentPeg.GetCenterOfPeg(), zapDistance);

                float closestDistance = float.PositiveInfinity;
                Peg closestPeg = null;
                foreach (Collider2D c in overlappingPegs)
                {
                    Peg p;
                    if (c.TryGetComponent(out p))
                    {
                        // The struck peg, pegs already in the chain, hit LongPegs, disabled pegs
                        // and pegs waiting for a delayed death cannot be jumped to.
                        if (_hitPegs.Contains(p) || 
                            (p is LongPeg && (p as LongPeg).hit) ||
                            p == peg || p.IsDisabled() || (p.IsDelayedDeath() && p.IsWaitingForDeath()))
                            continue;
                        float dist = Vector2.Distance(p.GetCenterOfPeg(), transform.position);
                        if (dist < closestDistance)
                        {
                            closestPeg = p;
                            closestDistance = dist;
                        }
                    }
                }


                if (closestPeg == null)
                {
                    break;
                }
                closestPeg.PegActivated(true);
                // Points are added in pairs, one pair per jump: a struck peg P jumping to A and
                // then B gives P, A, A, B.
                lineRendererZaps.Add(currentPeg.GetCenterOfPeg());
                lineRendererZaps.Add(closestPeg.GetCenterOfPeg());
                _hitPegs.Add(closestPeg);
                currentPeg = closestPeg;
            }

            if (lineRendererZaps.Count > 0)
            {
                _line.enabled = true;
                _line.positionCount = lineRendererZaps.Count;
                _line.SetPositions(lineRendererZaps.ToArray());
                // Killing the running fade drops its onComplete, so an earlier zap cannot hide
                // this new line partway through.
                _line.material.DOKill();
                _line.material.DOFade(0, zapFadeTime).From(1).onComplete += DisableRenderer;
            }
        }
        _hitPegs.Clear();
    }

    private void DisableRenderer()
    {
        _line.enabled = false;
    }
}
