namespace Calranex.Utility
{
    /// <summary>
    /// A little object to hold on to some simple user information in a better way than an array.
    /// </summary>
    public class ConnectionUser
    {
        public string ObjectId;
        public string PrimaryCallHandlerObjectId;
        public string LocationObjectId;
        public string DisplayName;
        public string Alias;
        public string PrimaryExtension;
        public string FirstName, LastName;

        public override string ToString()
        {
            return $"{FirstName}{LastName} [{Alias}], x{PrimaryExtension}";
        }
    }

}
