// Stand-in for the vendor's online licence server, which can't be reached here. It refuses every
// key.
namespace SOLNOTEC.Extensions
{
    public static class LicenseServer
    {
        public static bool check(string extensionId, string key)
        {
            return false;
        }
    }
}
