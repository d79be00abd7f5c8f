// Stand-in for System.DirectoryServices, whose Mono build holds every attribute value as a string,
// so that no photo can be read or written through it. Only the members PhotoADSync calls, handing
// on to an LDAP server through Novell.Directory.Ldap; values are byte[], as LDAP holds them.
using System.Collections.Generic;
using System.Linq;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        readonly string server;
        PropertyCollection properties;

        // LDAP://host:port/DN
        public DirectoryEntry(string path)
        {
            var parts = path.Substring("LDAP://".Length).Split(new[] { '/' }, 2);
            server = parts[0];
            Dn = parts[1];
        }

        internal string Dn { get; }
        public string Username { get; set; }
        public string Password { get; set; }

        public PropertyCollection Properties
        {
            get
            {
                if (properties == null)
                {
                    var read = new PropertyCollection();
                    foreach (LdapAttribute attribute in Connect().Read(Dn).getAttributeSet())
                        read[attribute.Name].AddRange(attribute.ByteValueArray.Select(value => value.Select(b => (byte)b).ToArray()));
                    properties = read;
                }
                return properties;
            }
        }

        // One connection for each server and login, kept open until the program ends: Mono's
        // Novell.Directory.Ldap now and then fails or crashes in Disconnect, racing its reader thread.
        static readonly Dictionary<string, LdapConnection> connections = new Dictionary<string, LdapConnection>();

        // Anonymous without Username; DOMAIN\name, as Active Directory takes it, binds as the entry
        // whose sAMAccountName is name, under the DC= part of this entry's DN.
        internal LdapConnection Connect()
        {
            string login = server + "|" + Username + "|" + Password;
            if (connections.TryGetValue(login, out var open))
                return open;
            var connection = new LdapConnection();
            var hostAndPort = server.Split(':');
            connection.Connect(hostAndPort[0], int.Parse(hostAndPort[1]));
            if (Username != null)
            {
                string domain = string.Join(",", Dn.Split(',').Where(part => part.Trim().StartsWith("DC=", StringComparison.OrdinalIgnoreCase)));
                string name = Username.Substring(Username.IndexOf('\\') + 1);
                var account = connection.Search(domain, LdapConnection.SCOPE_SUB, "(sAMAccountName=" + name + ")", new[] { "1.1" }, false).next();
                connection.Bind(account.DN, Password);
            }
            return connections[login] = connection;
        }

        public void CommitChanges()
        {
            var changes = properties.Changed.Select(change =>
            {
                var attribute = new LdapAttribute(change.Key);
                foreach (byte[] value in change.Value)
                    attribute.addValue(value.Select(b => (sbyte)b).ToArray());
                return new LdapModification(LdapModification.REPLACE, attribute);
            }).ToArray();
            Connect().Modify(Dn, changes);
            properties = null;
        }

        // Nothing is held for one entry: the connections stay open until the program ends.
        public void Dispose() { }

        internal DirectoryEntry Child(string dn) => new DirectoryEntry("LDAP://" + server + "/" + dn) { Username = Username, Password = Password };
    }

    public class PropertyCollection
    {
        readonly Dictionary<string, PropertyValueCollection> values = new Dictionary<string, PropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string propertyName) => values.TryGetValue(propertyName, out var found) && found.Count > 0;

        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                if (!values.TryGetValue(propertyName, out var found))
                    values[propertyName] = found = new PropertyValueCollection();
                return found;
            }
        }

        internal IEnumerable<KeyValuePair<string, PropertyValueCollection>> Changed => values.Where(value => value.Value.Changed);
    }

    public class PropertyValueCollection : List<object>
    {
        internal bool Changed { get; private set; }

        public new void Clear() { base.Clear(); Changed = true; }
        public new void Insert(int index, object value) { base.Insert(index, value); Changed = true; }
    }

    public class DirectorySearcher : IDisposable
    {
        readonly DirectoryEntry searchRoot;

        public DirectorySearcher(DirectoryEntry searchRoot) { this.searchRoot = searchRoot; }

        public string Filter { get; set; }

        // The whole subtree under the entry, searched by the server with the filter as it stands.
        public SearchResultCollection FindAll()
        {
            var found = new SearchResultCollection();
            var results = searchRoot.Connect().Search(searchRoot.Dn, LdapConnection.SCOPE_SUB, Filter, new[] { "1.1" }, false);
            while (results.hasMore())
                found.Add(new SearchResult(searchRoot.Child(results.next().DN)));
            return found;
        }

        public void Dispose() { }
    }

    public class SearchResultCollection : List<SearchResult>, IDisposable
    {
        public void Dispose() { }
    }

    public class SearchResult
    {
        readonly DirectoryEntry entry;

        internal SearchResult(DirectoryEntry entry) { this.entry = entry; }

        public DirectoryEntry GetDirectoryEntry() => entry;
    }
}
