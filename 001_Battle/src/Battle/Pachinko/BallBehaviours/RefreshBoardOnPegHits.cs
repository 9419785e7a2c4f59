/*
 * Refreshes the board after the ball hits enough regular pegs, and can also refresh on the first
 * regular hit. Hits are counted from the ball's peg-hit event.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
  public class RefreshBoardOnPegHits : MonoBehaviour
  {
    private BattleController _battleController;
    private PachinkoBall _pachinkoBall;
    public int hitsUntilRefresh = 7;
    public bool refreshesOnFirstHit;
    private int _currentHits = 0;
    private bool _hasHitFirstPeg;

    /// <summary>
    /// Shows hitsUntilRefresh in the localized text's REFRESH_PEG_COUNT parameter.
    /// </summary>
    private void OnValidate() =>
      GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue("REFRESH_PEG_COUNT",
        hitsUntilRefresh.ToString(), true);

    private void Awake()
    {
      _battleController = GameObject.FindWithTag("GameController")?.GetComponent<BattleController>();
      _pachinkoBall = GetComponent<PachinkoBall>();
    }

    private void OnEnable()
    {
      _pachinkoBall.OnPachinkoBallPegHit += PegHit;
    }

    private void OnDisable()
    {
      _pachinkoBall.OnPachinkoBallPegHit -= PegHit;
    }

    private void PegHit(Peg peg)
    {
      // Dummy balls and non-regular pegs never count.
      if (_pachinkoBall.IsDummy)
        return;
      
      if (peg.pegType != Peg.PegType.REGULAR)
        return;

      // The first-hit refresh is not counted. With 7, the board refreshes on the first hit and
      // again after 7 more.
      if (refreshesOnFirstHit && !_hasHitFirstPeg)
      {
        ResetBoard();

        _hasHitFirstPeg = true;

        return;
      }

      _currentHits++;
      
      if (_currentHits < hitsUntilRefresh) 
        return;
      
      ResetBoard();
      
      _currentHits = 0;
    }
    
    private void ResetBoard()
    {
      // The RESET broadcast is sent even if no BattleController was found.
      Peg.OnPegDestroyedMutable?.Invoke(Peg.PegType.RESET);
      
      if(_battleController != null)
        _battleController.ResetField(false);
    }
  }
}
