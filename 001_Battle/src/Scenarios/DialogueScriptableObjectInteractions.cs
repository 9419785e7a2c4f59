/*
 * An asset whose methods read and change the player's health. PopulateDialogueHealthVars pushes
 * current, maximum and half-maximum health into Dialogue System Lua variables. The other methods
 * heal, damage, or change maximum health on the two shared FloatVariables.
 */
using PixelCrushers.DialogueSystem;
using Relics;
using UnityEngine;

namespace Scenarios
{
    public class DialogueScriptableObjectInteractions : ScriptableObject
    {
      public RelicManager relicManager;
      
      public FloatVariable playerHealth;
      public FloatVariable playerMaxHealth;

      public void PopulateDialogueHealthVars()
      {
         DialogueLua.SetVariable("currentHealth", playerHealth.Value);
         DialogueLua.SetVariable("maxHealth", playerMaxHealth.Value);
         // The half is floored, so a maximum of 25 gives 12.
         DialogueLua.SetVariable("halfMaxHealth", Mathf.FloorToInt(playerMaxHealth.Value/2));
      }

      public void HealPlayer(float heal)
      {
         playerHealth.Add(heal);
      }

      public void IncreaseMaxHealth(float health)
      {
         playerMaxHealth.Add(health);
         // Current health rises by the same amount, so the gap to the maximum stays the same.
         playerHealth.Add(health);
      }
      
      public void ReduceMaxHealth(float health)
      {
         playerMaxHealth.Subtract(health);
         playerHealth.Add(0); //Clamp current health
      }
      
      public void ReduceMaxHealthByHalf()
      {
         // Subtracts the floored half, so an odd maximum keeps the larger part: 25 becomes 13.
         playerMaxHealth.Subtract(Mathf.FloorToInt(playerMaxHealth.Value/2));
         playerHealth.Add(0); //Clamp current health
      }

      public void DamagePlayer(float damage)
      {
         // When a REDUCE_LOST_HEALTH relic is used, the damage drops by one point: 5 becomes 4.
         if (relicManager.AttemptUseRelic(RelicEffect.REDUCE_LOST_HEALTH))
         {
            damage -= 1;
         }
         playerHealth.Subtract(damage);
      }
   }
}
