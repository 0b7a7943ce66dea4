/*
 * Exposes one shared LocalizedStringsResource instance, created once by the static constructor and
 * read through Resource.
 */
namespace HandsfreeSms.AppResources
{
    public class LocalizedStrings
    {
        public static LocalizedStringsResource Resource { get; private set; }
        static LocalizedStrings()
        {
            Resource = new LocalizedStringsResource();
        }
    }
}
