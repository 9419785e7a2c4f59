using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class BattleTests : GameTest
    {
        private readonly ITestOutputHelper _out;

        public BattleTests(ITestOutputHelper output)
        {
            _out = output;
        }

        [Fact]
        public void Explore()
        {
            StringWriter w = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(w);
            Debug.Verbose = true;
            try
            {
                Start();
                GameAssets.Current.Deck.InstantiateDeck(GameAssets.Current.StartingDeck.Balls);
                foreach (string line in File.ReadAllLines("/tmp/bt/cmds.txt"))
                {
                    if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                    Console.WriteLine("> " + line);
                    if (line.StartsWith("!enemies"))
                    {
                        foreach (var e in UnityEngine.Object.FindObjectsOfType<Battle.Enemies.Enemy>()) Console.WriteLine(e.name + " " + e.CurrentHealth + "/" + e.maxHealth + " at " + e.transform.position + " " + string.Join(",", e.StatusEffects.Select(x => x.EffectType + ":" + x.Intensity)));
                        var pse = UnityEngine.Object.FindObjectOfType<Battle.StatusEffects.PlayerStatusEffectController>();
                        Console.WriteLine("player blind " + pse.EffectStrength(Battle.StatusEffects.StatusEffectType.Blind));
                        continue;
                    }
                    if (line.StartsWith("!battle"))
                    {
                        string[] a = line.Split(' ');
                        if (a.Length > 1) StaticGameData.dataToLoad = GameAssets.Current.EasyBattles.Concat(GameAssets.Current.RandomBattles).Concat(GameAssets.Current.EliteBattles).Concat(GameAssets.Current.BossBattles).First(b => b.name == a[1]);
                        if (a.Length > 2) GameAssets.Current.Deck.InstantiateDeck(a.Skip(2).Select(n => GameAssets.Current.Orbs.First(o => o.name == n)).ToList());
                        SceneManager.LoadNow("Battle");
                        continue;
                    }
                    if (line.StartsWith("!axis "))
                    {
                        string[] a = line.Split(' ');
                        Rewired.ReInput.players.GetPlayer(0).SetAxis(a[1], float.Parse(a[2]));
                        continue;
                    }
                    if (line.StartsWith("!aimvec"))
                    {
                        var b = UnityEngine.Object.FindObjectOfType<BattleController>().pachinkoBall.GetComponent<PachinkoBall>();
                        var lr = UnityEngine.Object.FindObjectOfType<PredictionManager>().GetComponent<LineRenderer>();
                        Console.WriteLine("aim " + b.aimVector + " line " + lr.enabled + " " + lr.positionCount + " p5 " + (lr.positionCount > 5 ? lr.GetPosition(5).ToString() : ""));
                        continue;
                    }
                    if (line.StartsWith("!hp "))
                    {
                        GameAssets.Current.PlayerHealth.Set(float.Parse(line.Substring(4)));
                        continue;
                    }
                    if (line.StartsWith("!state"))
                    {
                        var bc = UnityEngine.Object.FindObjectOfType<BattleController>();
                        var st = typeof(BattleController).GetField("_battleState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
                        Console.WriteLine("state " + st + " ball " + (bc.pachinkoBall == null ? "none" : bc.pachinkoBall.name + " aiming " + bc.pachinkoBall.GetComponent<PachinkoBall>().IsAiming()) + " deck " + GameAssets.Current.Deck.shuffledDeck.Count + " hp " + GameAssets.Current.PlayerHealth.Value);
                        continue;
                    }
                    if (line.StartsWith("!balls"))
                    {
                        Console.WriteLine("balls " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<PachinkoBall>().Select(b => b.name + (b.IsFiring() ? " firing" : "") + " " + b.transform.position)));
                        continue;
                    }
                    if (line.StartsWith("!pegs"))
                    {
                        foreach (var p in UnityEngine.Object.FindObjectsOfType<Peg>().Where(p => p.gameObject.scene.name == "Battle")) if (p.pegType != Peg.PegType.REGULAR || p.IsDisabled()) Console.WriteLine(p.name + " " + p.pegType + (p.IsDisabled() ? " off" : ""));
                        continue;
                    }
                    Session.Run(line);
                }
            }
            finally
            {
                Console.SetOut(old);
                _out.WriteLine(w.ToString());
                _out.WriteLine("ERRORS:\n" + string.Join("\n", Debug.Errors));
            }
        }
    }
}
