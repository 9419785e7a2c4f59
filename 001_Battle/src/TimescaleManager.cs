/*
 * A singleton that survives scene loads and sets Time.timeScale from the Speedup button and from
 * ManualSpeedupToggle requests, using SettingsManager's toggle mode and speed level. The main menu
 * forces normal speed and clears both sped-up flags. Each frame runs at most one branch of the
 * if/else chain, so a pending manual request waits until no button branch applies.
 */
using Rewired;
using UnityEngine;

public class TimescaleManager : MonoBehaviour
{
   public static TimescaleManager Instance;

   private Player _player;
   
   private bool _isSpedUp = false;

   private bool _manualToggleRequested = false;
   private bool _isSpedUpManualToggle = false;

   private void Awake()
   {
      // DontDestroyOnLoad runs before the duplicate check, so a second copy stays alive only until
      // Destroy removes it.
      DontDestroyOnLoad(gameObject);

      _player = ReInput.players.GetPlayer(0);
      if (Instance == null)
      {
         Instance = this;
      }
      else
      {
         Destroy(gameObject);
      }
   }

   public void ManualSpeedupToggle()
   {
      _manualToggleRequested = true;
   }

   // Update is called once per frame
   void Update()
   {
      if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu")
      {
         if (Time.timeScale != 1)
         {
            Time.timeScale = 1;
         }
         _isSpedUp = false;
         _isSpedUpManualToggle = false;

         return;
      }
      
      //Check the original one first to make sure it doesn't override things
      if (_player.GetButtonDown("Speedup") && SettingsManager.Instance.SpeedupToggle)
      {
         // Toggle mode: each press switches between normal speed and SpeedupLevel.
         if (_isSpedUp)
         {
            Time.timeScale = 1;
            _isSpedUp = false;
         }
         else
         {
            Time.timeScale = SettingsManager.Instance.SpeedupLevel;
            _isSpedUp = true;
         }
      }
      else if(_player.GetButton("Speedup") && !SettingsManager.Instance.SpeedupToggle && !_isSpedUp)
      {
         
         // Hold mode: speeds up on the first held frame and clears the manual flag, so releasing
         // the button can restore normal speed.
         Time.timeScale = SettingsManager.Instance.SpeedupLevel;
         _isSpedUp = true;
         _isSpedUpManualToggle = false;

      }
      else if(!_player.GetButton("Speedup") && !SettingsManager.Instance.SpeedupToggle && _isSpedUp && !_isSpedUpManualToggle)
      {
         
         // Releasing in hold mode returns to normal speed, except while a manual speed-up is
         // active.
         Time.timeScale = 1;
         _isSpedUp = false;

      }

      //This check should be secondary so it doesn't check it every time we hold the button down
      else if (_manualToggleRequested && !_isSpedUpManualToggle)
      {
         // A first manual request raises the speed and a second one lowers it; neither changes
         // _isSpedUp.
         Time.timeScale = SettingsManager.Instance.SpeedupLevel;
         _isSpedUpManualToggle = true;
         _manualToggleRequested = false;
      }
      else if (_manualToggleRequested && _isSpedUpManualToggle)
      {
         Time.timeScale = 1;
         _isSpedUpManualToggle = false;
         _manualToggleRequested = false;
      }
   }
}
