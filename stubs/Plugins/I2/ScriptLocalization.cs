// Stand-in for I2 Localization's ScriptLocalization: the term's text in the current language, or
// null for a term that isn't in the terms file (see LocalizationManager).
namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Get(string Term)
        {
            return LocalizationManager.GetTranslation(Term);
        }
    }
}
