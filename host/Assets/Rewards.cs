// The rewards after a battle: the heal option's label, with the amount and percent its button's
// LocalizationParamsManager receives.
namespace Host
{
    internal sealed partial class GameAssets
    {
        partial void CreateRewards()
        {
            Language.AddTerm("Menu/post_battle_heal", "Heal {[POST_BATTLE_HEAL_AMOUNT]} ({[POST_BATTLE_HEAL_PERCENT]}%)",
                "{[POST_BATTLE_HEAL_AMOUNT]} heilen ({[POST_BATTLE_HEAL_PERCENT]} %)");
        }
    }
}
