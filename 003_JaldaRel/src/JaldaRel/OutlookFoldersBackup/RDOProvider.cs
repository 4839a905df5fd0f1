/*
 * Provides the current email address, fetched through a RedemptionProvider on first read and
 * cached in a static field.
 */
namespace JaldaRel.OutlookFoldersBackup
{
    public static class RDOProvider
    {
        static string _emailAddress;
        public static string CurrentEmailAddress
        {
            get
            {
                // A null result is stored as well, so it leads to a new lookup on the next read.
                if(_emailAddress != null)
                    return _emailAddress;
                using (var s = new RedemptionProvider(null, null))
                {
                    return _emailAddress = s.GetCurrentEmailAddress();
                }
            }
        }
    }

}
