// Stand-in for the Skype for Business client SDK: a contact known by its address.
namespace Microsoft.Lync.Model
{
    public class Contact
    {
        private readonly string uri;

        internal Contact(string uri)
        {
            this.uri = uri;
        }

        public string Uri
        {
            get { return uri; }
        }
    }
}
