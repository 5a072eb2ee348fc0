// Stand-in for System.DirectoryServices.ActiveDirectory.Domain (the current domain of the stand-in directory).
namespace System.DirectoryServices.ActiveDirectory
{
    public class Domain
    {
        private Domain()
        {
        }

        public static Domain GetCurrentDomain()
        {
            return new Domain();
        }

        public DirectoryEntry GetDirectoryEntry()
        {
            return new DirectoryEntry(DirectoryData.Load().Domain);
        }
    }
}
