// Stand-in for System.DirectoryServices.AccountManagement (PrincipalContext, Principal) over the stand-in directory.
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain,
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType ContextType)
        {
        }

        public bool ValidateCredentials(string UserName, string Password)
        {
            return DirectoryData.Load().Objects.Any(Entry => Entry.Kind == "user"
                && string.Equals(Entry.Name, UserName, StringComparison.OrdinalIgnoreCase)
                && Entry.Password == Password);
        }

        public void Dispose()
        {
        }
    }

    public class Principal : IDisposable
    {
        private readonly DirectoryObject Entry;

        private Principal(DirectoryObject Entry)
        {
            this.Entry = Entry;
        }

        public string Name => Entry.Name;

        public SecurityIdentifier Sid => new(Entry.Sid);

        public void Dispose()
        {
        }

        public static Principal FindByIdentity(PrincipalContext Context, string IdentityValue)
        {
            var Entry = DirectoryData.Load().Objects.FirstOrDefault(Candidate =>
                string.Equals(Candidate.Name, IdentityValue, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Candidate.Sid, IdentityValue, StringComparison.OrdinalIgnoreCase));
            return Entry == null ? null : new Principal(Entry);
        }

        // All groups, nested ones included.
        public IEnumerable<Principal> GetGroups()
        {
            var Data = DirectoryData.Load();
            var Groups = new List<DirectoryObject>();
            // This stub follows nested memberships, unlike the library's GetGroups, which returns
            // only groups the principal directly belongs to.
            var Pending = new Queue<string>(Entry.MemberOf);
            while (Pending.Count > 0)
            {
                var Group = Data.FindByDn(Pending.Dequeue());
                if (Group != null && !Groups.Contains(Group))
                {
                    Groups.Add(Group);
                    foreach (var Dn in Group.MemberOf)
                    {
                        Pending.Enqueue(Dn);
                    }
                }
            }

            return Groups.Select(Group => new Principal(Group)).ToList();
        }
    }
}
