namespace BrivoRio.SyncManager.Providers.Outlook
{
  /// <summary>
  /// MAPI property tags read from items by their numeric tag.
  /// </summary>
  public static class MAPITags
  {
    public const int PR_MESSAGE_FLAGS = 0x0E070003;
  }
}
