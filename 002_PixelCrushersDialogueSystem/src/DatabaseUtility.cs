namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// This class adds some helper functions to DialogueDatabase to make it easier
    /// to create new databases, etc.
    /// </summary>
    public static class DatabaseUtility
    {

        /// <summary>
        /// Creates a new DialogueDatabase instance with default emphasis settings.
        /// If createDefaultAssets is true, it also adds a Player actor and an
        /// Alert variable.
        /// </summary>
        public static DialogueDatabase CreateDialogueDatabaseInstance(bool createDefaultAssets = false)
        {
            Template template = Template.FromDefault();
            // The wrapper type is used when one is registered, otherwise the base DialogueDatabase
            // type; the cast assumes the created object derives from DialogueDatabase.
            DialogueDatabase d = ScriptableObjectUtility.CreateScriptableObject(RuntimeTypeUtility.GetWrapperType(typeof(DialogueDatabase)) ?? typeof(DialogueDatabase)) as DialogueDatabase;
            d.ResetEmphasisSettings();
            if (createDefaultAssets)
            {
                // Both default assets use ID 1, so this runs only on a freshly created, empty
                // database.
                d.actors.Add(template.CreateActor(1, "Player", true));
                d.variables.Add(template.CreateVariable(1, "Alert", string.Empty));
            }
            return d;
        }

    }
}
