// The project's localization source: English (and one more language, so the language option has a
// choice), with the terms the code reads. Relics and orbs add their own terms where they are made.
using I2.Loc;

namespace Host
{
    internal sealed partial class GameAssets
    {
        /// <summary>
        /// The seven keys match, in the same order, the seven Cruciball/ terms added in
        /// CreateLocalization; a key added here needs a term there as well.
        /// </summary>
        public static readonly string[] CruciballKeys =
        {
            "additional_stones", "elites_in_scenario", "regular_enemies_health", "misnavigation_damage",
            "fewer_special_pegs", "reduced_post_battle_heal", "bosses_health"
        };

        /// <summary>
        /// Must run before CreateMapData and CreateOrbs, which call Language.AddTerm on the object
        /// created here, so Language has to exist first.
        /// </summary>
        private void CreateLocalization()
        {
            // Every term of the game goes into this single source, including the ones other parts
            // add later through Language.AddTerm.
            Language = new LanguageSourceData();
            // The tuples below give their English text first and German second, the same order the
            // languages are added in.
            Language.AddLanguage("English", "en");
            Language.AddLanguage("Deutsch", "de");
            (string term, string en, string de)[] terms =
            {
                ("Menu/continue_game", "Continue your saved run?", "Gespeicherten Lauf fortsetzen?"),
                ("Menu/start_new_game_delete_old_data", "Start a new run? The saved run will be deleted.", "Neuen Lauf beginnen? Der gespeicherte Lauf wird gelöscht."),
                ("Menu/save_data_corrupted", "The save file was damaged and has been reset.", "Die Speicherdatei war beschädigt und wurde zurückgesetzt."),
                ("Menu/New Orb", "New Orb", "Neue Kugel"),
                ("Menu/Upgrade", "Upgrade", "Verbessern"),
                ("Menu/Add", "Add", "Hinzufügen"),
                ("Menu/Remove", "Remove", "Entfernen"),
                ("Menu/Duplicate", "Duplicate", "Verdoppeln"),
                ("Menu/attack_label", "Attack", "Angriff"),
                ("Menu/critical_label", "Critical", "Kritisch"),
                ("Miss!", "Miss!", "Daneben!"),
                ("Crit!", "Crit!", "Krit!"),
                ("multi_crit", "Multi Crit!", "Multi-Krit!"),
                ("overkill_stun", "Stunned!", "Betäubt!"),
                ("Keywords/crit", "Crit: a crit peg makes the attack use the orb's crit damage.", "Krit: ein Krit-Stift lässt den Angriff den Krit-Schaden der Kugel nutzen."),
                ("Keywords/refresh", "Refresh: brings every popped peg back.", "Auffrischen: bringt alle geplatzten Stifte zurück."),
                ("Keywords/bomb", "Bomb: explodes after two hits and damages every enemy.", "Bombe: explodiert nach zwei Treffern und trifft alle Gegner."),
                ("Orbs/level_short", "Lv {[ORB_LEVEL]}", "St {[ORB_LEVEL]}"),
                ("Cruciball/additional_stones", "You start with an extra stone.", "Du beginnst mit einem zusätzlichen Stein."),
                ("Cruciball/elites_in_scenario", "Elites can appear in events.", "Eliten können in Ereignissen auftauchen."),
                ("Cruciball/regular_enemies_health", "Enemies have more health.", "Gegner haben mehr Leben."),
                ("Cruciball/misnavigation_damage", "Missing the navigation slots hurts more.", "Verfehlte Navigationsfächer schmerzen mehr."),
                ("Cruciball/fewer_special_pegs", "Fewer crit and refresh pegs.", "Weniger Krit- und Auffrisch-Stifte."),
                ("Cruciball/reduced_post_battle_heal", "Less healing after battles.", "Weniger Heilung nach Kämpfen."),
                ("Cruciball/bosses_health", "Bosses have more health.", "Bosse haben mehr Leben.")
            };
            // Each tuple is deconstructed and added as one term with both translations, so a
            // term's key, English and German text stay together on one line of the table.
            foreach ((string term, string en, string de) in terms) Language.AddTerm(term, en, de);
            // The source is registered once, here; terms added to Language later go into the same
            // object.
            LocalizationManager.AddSource(Language);
        }
    }
}
