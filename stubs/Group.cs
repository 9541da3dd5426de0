// Stand-in for the Skype for Business client SDK: a contact group, kept in memory.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Lync.Model.Group
{
    public enum GroupType
    {
        UserGroup = 1
    }

    public class Group
    {
        private readonly List<Contact> contacts = new List<Contact>();

        internal Group(string name, GroupType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }

        public GroupType Type { get; private set; }

        public IAsyncResult BeginAddContact(Contact contact, AsyncCallback callback, object state)
        {
            // Adds at once and calls back before returning, unlike the SDK, which completes
            // asynchronously.
            return ContactManager.Run(() => { lock (contacts) { contacts.Add(contact); } }, callback, state);
        }

        public void EndAddContact(IAsyncResult result)
        {
            ((Task)result).Wait();
        }
    }
}
