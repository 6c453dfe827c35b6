/*
 * Shared contracts and enums for localization: a lookup for named parameter values, a typed loader
 * from asset bundles, translation-request data, and the kinds of terms, language data, spreadsheet
 * updates and translation tags.
 */
namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
    }

    public interface IResourceManager_Bundles
    {
        T LoadFromBundle<T>(string path) where T : UnityEngine.Object;
    }

    /// <summary>
    /// AutoTranslated_All is 255, every bit of the byte, so it covers Normal (1) and Touch (2).
    /// </summary>
    public enum TranslationFlag : byte
    {
        AutoTranslated_Normal = 1,
        AutoTranslated_Touch = 2,
        AutoTranslated_All = 255
    }

    public struct TranslationRequest
    {
        public string Term;
        public string Text;
        public string LanguageCode;
        public string[] TargetLanguagesCode;
        public string[] Results;
    }

    /// <summary>
    /// The values are the separate bits 1, 2 and 4.
    /// </summary>
    public enum eLanguageDataFlags
    {
        DISABLED = 1,
        KEEP_LOADED = 2,
        NOT_LOADED = 4
    }

    public enum eSpreadsheetUpdateMode
    {
        None,
        Replace,
        Merge,
        AddNewTerms
    }

    public enum eTermType
    {
        Text,
        Font,
        Texture,
        AudioClip,
        GameObject,
        Sprite,
        Material,
        Object
    }

    public enum eTransTag_Input
    {
        Any,
        PC,
        Touch
    }

    public enum eTransTag_Plural
    {
        Any,
        Zero,
        One,
        Many
    }
}
