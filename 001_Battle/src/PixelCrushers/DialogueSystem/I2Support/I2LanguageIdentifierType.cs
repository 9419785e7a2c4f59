namespace PixelCrushers.DialogueSystem.I2Support
{
    /// <summary>
    /// The identifier type used for communication with I2.
    /// </summary>
    public enum I2LanguageIdentifierType
    {
        LanguageName,
        LanguageCode
    }
}
