namespace SOLNOTEC.Extensions
{
    public class License
    {
        private readonly string _ei;

        public License(string ei)
        {
            _ei = ei;
        }

        // Only Link sets this, from the licence server's answer.
        public bool isLicensed { get; private set; }

        public void Link(string key)
        {
            if (string.IsNullOrEmpty(key)) return;
            isLicensed = LicenseServer.check(_ei, key);
        }
    }
}
