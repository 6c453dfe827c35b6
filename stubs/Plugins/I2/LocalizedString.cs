// Stand-in for I2 Localization's LocalizedString: made from a term, read as the term's text in the
// current language (null for a term that isn't in the terms file).
namespace I2.Loc
{
    public struct LocalizedString
    {
        public string mTerm;

        public static implicit operator LocalizedString(string term)
        {
            LocalizedString s = new LocalizedString();
            s.mTerm = term;
            return s;
        }

        public static implicit operator string(LocalizedString s)
        {
            return s.ToString();
        }

        public override string ToString()
        {
            return LocalizationManager.GetTranslation(mTerm);
        }
    }
}
