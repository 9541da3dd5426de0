// Stand-in for the Skype for Business client SDK: the client's groups and contacts, kept in memory.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Lync.Model.Group;

namespace Microsoft.Lync.Model
{
    public class ContactManager
    {
        private readonly List<Group.Group> groups = new List<Group.Group>();

        /// <summary>A copy of the groups, so that a caller may remove groups while it enumerates them</summary>
        public IEnumerable<Group.Group> Groups
        {
            get { lock (groups) { return groups.ToArray(); } }
        }

        public IAsyncResult BeginAddGroup(string name, AsyncCallback callback, object state)
        {
            return Run(() => { lock (groups) { groups.Add(new Group.Group(name, GroupType.UserGroup)); } }, callback, state);
        }

        public void EndAddGroup(IAsyncResult result)
        {
            ((Task)result).Wait();
        }

        public IAsyncResult BeginRemoveGroup(Group.Group group, AsyncCallback callback, object state)
        {
            return Run(() => { lock (groups) { groups.Remove(group); } }, callback, state);
        }

        public void EndRemoveGroup(IAsyncResult result)
        {
            ((Task)result).Wait();
        }

        public Contact GetContactByUri(string uri)
        {
            return new Contact(uri);
        }

        /// <summary>Do the work at once, then call the callback with a result that holds the state</summary>
        internal static IAsyncResult Run(Action work, AsyncCallback callback, object state)
        {
            Task task = new Task(s => work(), state);
            task.RunSynchronously();
            if (callback != null)
                callback(task);
            return task;
        }
    }
}
