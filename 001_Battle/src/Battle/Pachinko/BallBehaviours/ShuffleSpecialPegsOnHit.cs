/*
 * Counts the ball's peg hits and asks the peg manager to shuffle special pegs once enough hits
 * have built up.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
  public class ShuffleSpecialPegsOnHit : MonoBehaviour
  {
    private BattleController _battleController;
    private PachinkoBall _pachinkoBall;
    public int hitsUntilRefresh = 5;
    private int _currentHits = 0;
    
    private void OnValidate() =>
      GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue(LocParamKeys.SHUFFLE_HITS,
        hitsUntilRefresh.ToString(), true);

    private void Awake()
    {
      _battleController = GameObject.FindWithTag("GameController")?.GetComponent<BattleController>();
      _pachinkoBall = GetComponent<PachinkoBall>();
    }

    private void OnEnable()
    {
      if(_pachinkoBall != null)
        _pachinkoBall.OnPachinkoBallPegHit += PegHit;
    }

    private void OnDisable()
    {
      if(_pachinkoBall != null)
        _pachinkoBall.OnPachinkoBallPegHit -= PegHit;
    }

    private void PegHit(Peg peg)
    {
      if (peg == null)
        return;

      // No hits are counted when no BattleController was found.
      if (_battleController != null)
      {
        // Hits on any peg type are counted, but a shuffle fires only on a regular peg. With 5,
        // hits past 5 on special pegs keep counting until the next regular hit.
        _currentHits++;

        if (_currentHits >= hitsUntilRefresh && peg.pegType == Peg.PegType.REGULAR)
        {
          _battleController.pegManager.ShuffleSpecialPegs(true);
          
          _currentHits = 0;
        }
      }
    }

    private void ClearNumHits()
    {
      _currentHits = 0;
    }
  }
}
