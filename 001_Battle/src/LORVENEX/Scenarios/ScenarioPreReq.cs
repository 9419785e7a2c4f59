/*
 * Explicit values group members by tens. A member without a value is one more than the previous
 * member, so TwoUpgradableOrbs is 11 and ThreeOrMoreOrbs is 21.
 */
namespace LORVENEX.Scenarios
{
    public enum ScenarioPreReq
    {
        None,
        OneUpgradableOrb = 10,
        TwoUpgradableOrbs,
        OneOrMoreOrbs = 19,
        TwoOrMoreOrbs,
        ThreeOrMoreOrbs,
        FiveOrMoreOrbs = 23,
        TwoOrMoreStones = 30,
        TenPlusDamage = 40,
        PreviousBossFightsAvailable = 50,
        SecretTunnelAvailable = 60
    }
}
