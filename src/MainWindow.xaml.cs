using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.DirectoryServices;
using System.Security.Cryptography;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Group;


namespace DepartmentToSkype
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        LyncClient lc;
        string cg = "";
        string user = "";
        string pwd = "";
        string domain = "";
        string dept = "";
        string failure = null;

        /// <summary>  Event handler for search button click event
        /// </summary>        
        /// <param name="sender">object that sent the event</param>
        /// <param name="e">event args</param>
        private void adSearchButton_Click(object sender, RoutedEventArgs e)
        {
            //  Find all the departments that match the search string
            loadDepartments();
        }
 
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //  Get the client, and just exit if it's not running
            try
            {
                //  Connect to the client
                this.lc = LyncClient.GetClient(false);
            }
            catch
            {
                //  Let the user know the execption and exit
                MessageBox.Show("Ooops.  You need to have your Skype for Business Client Running First.");
                
                // Loaded still runs to the end after Close, and the catch around loadGroups
                // absorbs the missing client.
                this.Close();
            }

            //  Try and load the credentials from the settings file
            try
            {
                //Load the credentials from a settings file
                this.adUser.Text = DR.Dlib.GetFileContents("aduser.txt");
                // Missing or unreadable files are ignored, so the fields stay blank on a first
                // run.
                this.adPwd.Password = unprotectPassword(DR.Dlib.GetFileContents("adpassword.txt"));
                this.adDomain.Text = DR.Dlib.GetFileContents("addomain.txt");
            }
            catch { }

            //  Load the groups
            try
            {
                loadGroups();
            }
            catch
            { }
        }

        /// <summary>Load Skype for Business Groups</summary>
        private void loadGroups()
        {
            //  Find all the instant message groups
            try
            {
                List<string> gnames = new List<string>();

                // This throws if the client was never obtained, and the outer catch then leaves
                // the list unset.
                foreach (Group g in this.lc.ContactManager.Groups)
                {
                    try
                    {
                        //  Only show these groups
                        if (g.Type == (GroupType)1 | g.Type == (GroupType)3 |
                            g.Type == (GroupType)5 | g.Type == (GroupType)4)
                        {
                            // Only the group types listed above are shown, and each name
                            // appears once even if several groups share it.
                            if (gnames.Contains(g.Name) == false)
                                gnames.Add(g.Name);
                        }
                    }
                    catch { }
                }

                s4bGroups.ItemsSource = gnames;
            }
            catch { }
            
        }

        private void addToGroup(Group g, Contact c, bool retry = true)
        {
            try
            {
                // The add is asynchronous, and the callback completes it on the client's thread.
                g.BeginAddContact(c, delegate (IAsyncResult myar) { g.EndAddContact(myar); }, null);
            }
            catch
            {
                //  If it fails, try it again once; a contact that still can't be added is skipped
                if (retry)
                    addToGroup(g, c, false);
            }
        }

        private void removeGroup(string name)
        {
            try
            {
                foreach (Group g in this.lc.ContactManager.Groups)
                {
                    if (g.Name == name)
                    {
                        // Every group with this name is removed, not just the first match.
                        lc.ContactManager.BeginRemoveGroup(g, delegate (IAsyncResult myar) { lc.ContactManager.EndRemoveGroup(myar); }, null);
                    }
                }
            }
            catch { }
        }

        private void createGroup(string name)
        {
            try
            {
                lc.ContactManager.BeginAddGroup(name, delegate (IAsyncResult myar) { lc.ContactManager.EndAddGroup(myar); }, null);
            }
            catch { }
        }
        
        /// <summary>
        /// Event handler for add button click
        /// </summary>
        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            //  Make a copy of everything so we can run it as a background process below
            this.cg = this.clientGroup.Text;
            // These copies are read by the background task, which cannot read the controls
            // directly.
            this.user = adUser.Text;
            this.pwd = adPwd.Password;
            this.domain = this.adDomain.Text;
            // The department is trimmed so that it matches the directory value in the exact-match
            // filter.
            this.dept = this.adDepts.SelectedItem == null ? "" : this.adDepts.SelectedItem.ToString().Trim();
            this.failure = null;

            //  Check for the client group.  This means we mean to add the department
            //  to a different group name
            if (String.IsNullOrEmpty(this.clientGroup.Text) || String.IsNullOrEmpty(this.dept))
            {
                MessageBox.Show("You need to select a department first");
                return;
            }

            //  Background activity
            Task.Factory.StartNew(() =>
                {
                    //  Set the status
                    this.Dispatcher.BeginInvoke(new Action(() => { this.statusText.Text = "Creating Group";
                    // Removing runs before creating so that the new group is not matched by name
                    // and removed as well.
                    this.cProg.Maximum = 10; this.cProg.Value = 3; removeGroup(this.clientGroup.Text); }));

                    // Removal is asynchronous, so the pause gives the client time to finish before
                    // the same name is added again.
                    System.Threading.Thread.Sleep(3000);

                    //  Create the group, or update it
                    this.Dispatcher.BeginInvoke(new Action(()=> { createGroup(this.clientGroup.Text);
                    this.cProg.Value = 5; this.statusText.Text = "Finding Group"; }));

                    //  Sleep for a few seconds to make sure skype has a chance to catch up
                    System.Threading.Thread.Sleep(5000);


                    //  Find the newly added group
                    foreach (Group g in this.lc.ContactManager.Groups)
                    {
                        try
                        {
                            // Groups are matched by name, so if several share the name, each one
                            // gets the users.
                            if (g.Name == this.cg)
                            {
                                //  Set the status
                                this.Dispatcher.BeginInvoke(new Action(()=> { this.statusText.Text = "Adding Users"; }));

                                //  Add the users
                                loadUsers(g);
                            }
                        }
                        catch { }
                    }

                    this.Dispatcher.BeginInvoke(new Action(()=> { this.statusText.Text = this.failure ?? "Finsihed."; this.cProg.Value = 10; }));

                });
           

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //  The window closed before the credentials were loaded (no client), so the stored ones are kept
            if (this.lc == null)
                return;

            //  Save the credendtials to the text file
            try
            {
                //Save the credentials so they can be reloaded 
                DR.Dlib.SaveTextToFile(adUser.Text, "aduser.txt");
                // The password is stored protected, and the user name and domain are stored as
                // plain text.
                DR.Dlib.SaveTextToFile(protectPassword(adPwd.Password), "adpassword.txt");
                DR.Dlib.SaveTextToFile(adDomain.Text, "addomain.txt");
            }
            catch { }
        }

        /// <summary>Encrypt the password for the current Windows user before it is stored</summary>
        private static string protectPassword(string password)
        {
            // A null password is stored as an empty one, so the file is always written.
            byte[] data = Encoding.UTF8.GetBytes(password ?? "");
            // CurrentUser scope means only the same Windows user can unprotect the file, so
            // copying it to another account makes the read fall back to the old form.
            return Convert.ToBase64String(ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser));
        }

        /// <summary>Read a stored password, accepting files written in the older base64 form</summary>
        private static string unprotectPassword(string stored)
        {
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (CryptographicException)
            {
                // A stored value that is not a protected blob for this Windows user (for example
                // one written in the older base64 form) fails to unprotect and is read as base64
                // instead.
                return DR.Dlib.base64Decode(stored);
            }
            catch (FormatException)
            {
                // A stored value that is not valid base64 at all also goes to the old decoder.
                return DR.Dlib.base64Decode(stored);
            }
        }


        /// <summary>
        /// Create the directory entry object that is reuqired to find all the users
        /// </summary>
        /// <param name="domain">The domain name of the LDAP directory</param>
        /// <param name="path">the ldap path direct to the person objects</param>
        /// <param name="secure">use the encryption AuthenticationType</param>
        /// <param name="user">The user with permissions to query the ldap directory</param>
        /// <param name="pwd">the password for the user</param>
        /// <returns>a directory entry object</returns>
        private DirectoryEntry createDirectoryEntry(string domain,  bool secure, string path, string user, string pwd)
        {
            //Try and convert the domain.com to a dc string
            if (domain.Contains("."))
            {
                // Each dot-separated label becomes a DC part, e.g. "corp.example.com" gives
                // "DC=corp,DC=example,DC=com".
                path = "DC=" + domain.Replace(".", ",DC=");
            }
            else
            {
                // A name without a dot is treated as a .com domain, e.g. "corp" gives
                // "DC=corp,DC=com".
                path = @"DC=" + domain + ",DC=com";
            }

            DirectoryEntry entry = new DirectoryEntry("LDAP://" + domain, user, pwd);
            // Both branches above set a path, so the entry always ends up pointing at the domain
            // root container.
            if (!string.IsNullOrEmpty(path))
            {
                entry.Path = "LDAP://" + domain + "/" + path;
            }

            // Secure is the default, and Encryption replaces it rather than adding to it when
            // secure is true.
            entry.AuthenticationType = AuthenticationTypes.Secure;

            try
            {
                if (secure)
                {
                    entry.AuthenticationType = AuthenticationTypes.Encryption;
                }
            }
            catch { }

            return entry;
        }

        /// <summary>Escape the characters that have a meaning in an LDAP filter</summary>
        private static string escapeLdapFilter(string value)
        {
            if (String.IsNullOrEmpty(value))
                return "";

            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    // Each character is escaped on its own, so backslashes added here are never
                    // escaped again; e.g. "R&D (East)" becomes "R&D \28East\29".
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }
      

        /// <summary>Load Departments in Active Directory</summary>
        private void loadDepartments()
        {
            //  Load all the matching departments
            try
            {
                string user = adUser.Text;
                string pwd = adPwd.Password;
                string domain = adDomain.Text;


                DirectorySearcher deptSearch = new DirectorySearcher(createDirectoryEntry(domain, false, "", user, pwd));
                // The wildcards on both sides make this a substring match, and an empty search box
                // matches every user who has any department.
                deptSearch.Filter = "(&(objectCategory=person)(objectClass=user)(department=*" + escapeLdapFilter(this.adSearchbox.Text) + "*))";
                deptSearch.PropertiesToLoad.Add("department");
                SearchResultCollection deptres = deptSearch.FindAll();
                List<string> finaldepts = new List<string>();

                foreach (SearchResult res in deptres)
                {
                    try
                    {
                        // Users with no department value throw here and are skipped; the list
                        // keeps the order in which departments are first seen.
                        string dept = res.Properties["department"][0].ToString();

                        if (!finaldepts.Contains(dept))
                        {
                            finaldepts.Add(dept);
                        }

                    }
                    catch { }

                }

                this.adDepts.ItemsSource = finaldepts;
                deptres.Dispose();
                deptSearch.SearchRoot.Dispose();
            }
            catch (Exception ex)
            {
                //  A wrong password or an unreachable directory is shown instead of an unchanged list
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>Add the Active Directory users of the department to a group</summary>
        private void loadUsers(Group g)
        {
            try
            {
                //Now Load the AD users
                DirectorySearcher directorySearcher = new DirectorySearcher(createDirectoryEntry(this.domain,  false, "", this.user, this.pwd));
                // Unlike the search, this is an exact match on the selected department, with no
                // wildcards.
                directorySearcher.Filter = "(&(objectCategory=person)(objectClass=user)(department=" + escapeLdapFilter(this.dept) + "))";
                directorySearcher.PropertiesToLoad.Add("department");
                directorySearcher.PropertiesToLoad.Add("msRTCSIP-Line");
                directorySearcher.PropertiesToLoad.Add("msRTCSIP-PrimaryUserAddress");
                directorySearcher.PropertiesToLoad.Add("telephoneNumber");
                directorySearcher.PropertiesToLoad.Add("mail");

                SearchResultCollection results = directorySearcher.FindAll();
                foreach (SearchResult res in results)
                {
                    try
                    {
                        Contact c = null;
                        try
                        {
                            //  The the SIP URI
                            string suri = res.Properties["msRTCSIP-PrimaryUserAddress"][0].ToString();

                            //  Try the find the contact intially.  Will probably fail
                            c = lc.ContactManager.GetContactByUri(suri);
                        }
                        catch { }

                        try
                        {
                            //  Try it via email
                            if (c == null)
                            {
                                // If the SIP address finds no contact, the mail address is tried
                                // next and then the phone number.
                                c = lc.ContactManager.GetContactByUri(res.Properties["mail"][0].ToString());
                            }
                        }
                        catch { }

                        try
                        {
                            //  Try it via phone number
                            if (c == null)
                            {
                                c = lc.ContactManager.GetContactByUri(res.Properties["telephoneNumber"][0].ToString());
                            }
                        }
                        catch { }

                        //  A user found by none of the three is skipped
                        if (c == null)
                            continue;

                        //  Set the status
                        this.Dispatcher.BeginInvoke(new Action(()=> { this.statusText.Text = "Adding " + c.Uri + " to " + g.Name; }));

                        //  Add the user
                        addToGroup(g, c);
                    }
                    catch { }
                }




                results.Dispose();
                directorySearcher.SearchRoot.Dispose();
            }
            catch (Exception ex)
            {
                //  A wrong password or an unreachable directory is shown instead of a finished status
                this.failure = ex.Message;
            }
        }

        private void adDepts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The group name defaults to the department name. SelectedItem is null when the
                // list is replaced, and that throw is ignored.
                this.clientGroup.Text = this.adDepts.SelectedItem.ToString();
            }
            catch{}
        
        }
    }
}
