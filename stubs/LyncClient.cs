// Stand-in for the Skype for Business client SDK: the one client of this process, kept in memory.
namespace Microsoft.Lync.Model
{
    public class LyncClient
    {
        private static readonly LyncClient client = new LyncClient();

        private readonly ContactManager contactManager = new ContactManager();

        /// <summary>Get the client; this stand-in has one client a process, whatever is asked</summary>
        public static LyncClient GetClient(bool separateClient)
        {
            return client;
        }

        public ContactManager ContactManager
        {
            get { return contactManager; }
        }
    }
}
