namespace LitJson
{
    /// <summary>
    /// The game reads a string node with GetString() (HCallbackHelper); the LitJson package keeps that
    /// method an explicit IJsonWrapper member, so it is offered here under the same name.
    /// </summary>
    public static class JsonDataExtensions
    {
        public static string GetString(this JsonData data)
        {
            return ((IJsonWrapper)data).GetString();
        }
    }
}
