namespace Calranex.Utility
{
    /// <summary>
    /// a little object to hold on to some simple tenant information in a better way than an array
    /// </summary>
    public class TenantDetail
    {
        public string ObjectId;
        public string TenantAlias;
        public string TenantSmtpDomain;
        public string Description;

        public override string ToString()
        {
            return $"{TenantAlias}{Description}";
        }
    }

}
