using System.Runtime.CompilerServices;

// The tests set the "OutlookFoldersBackup" settings in memory.
[assembly: InternalsVisibleTo("Tests")]
