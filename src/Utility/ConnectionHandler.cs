namespace Calranex.Utility
{
    /// <summary>
    /// A little object to hold on to some simple handler information in a better way than an array.
    /// </summary>
    public class ConnectionHandler
    {
        public string ObjectId;
        public string LocationObjectId;
        public string DisplayName;
        public string Extension;
        public UnityObjectType HandlerType;

        public override string ToString()
        {
            return $"{DisplayName} x{Extension} [{HandlerType.ToString()}]";
        }
    }

}
