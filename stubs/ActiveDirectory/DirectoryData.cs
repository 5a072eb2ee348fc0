// Stand-in for the Active Directory domain's object store: the entries of directory.txt (or of the file named by PRILETRA_DIRECTORY).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace System.DirectoryServices
{
    internal class DirectoryObject
    {
        public string Kind;
        public string Name;
        public string Sid;
        public string Dn;
        public string[] MemberOf;
        public string Password;
        public string[] ObjectClass;
        public string ObjectCategory;

        public object[] GetValues(string PropertyName)
        {
            switch (PropertyName.ToLowerInvariant())
            {
                case "objectsid":
                    var Identifier = new SecurityIdentifier(Sid);
                    var Bytes = new byte[Identifier.BinaryLength];
                    Identifier.GetBinaryForm(Bytes, 0);
                    return new object[] { Bytes };
                case "memberof":
                    return MemberOf;
                case "name":
                    return new object[] { Name };
                case "objectclass":
                    return ObjectClass;
                case "objectcategory":
                    return new object[] { ObjectCategory };
                default:
                    return new object[0];
            }
        }
    }

    internal class DirectoryData
    {
        public DirectoryObject Domain;
        public List<DirectoryObject> Objects = new();

        public static DirectoryData Load()
        {
            var FileName = Environment.GetEnvironmentVariable("PRILETRA_DIRECTORY");
            if (string.IsNullOrEmpty(FileName))
            {
                FileName = Path.Combine(Path.GetDirectoryName(new Uri(typeof(DirectoryData).Assembly.CodeBase).LocalPath), "directory.txt");
            }

            var Data = new DirectoryData();
            foreach (var Line in File.ReadAllLines(FileName))
            {
                if (Line.Trim().Length == 0 || Line.StartsWith("#"))
                {
                    continue;
                }

                var Fields = Line.Split(';');
                if (Fields[0] == "domain")
                {
                    Data.Domain = new DirectoryObject
                    {
                        Kind = "domain",
                        Name = Fields[2].Split('.')[0],
                        Sid = Fields[3],
                        Dn = "DC=" + string.Join(",DC=", Fields[2].Split('.')),
                        MemberOf = new string[0],
                        ObjectClass = new[] { "top", "domain", "domainDNS" },
                        ObjectCategory = "Domain-DNS",
                    };
                    continue;
                }

                Data.Objects.Add(new DirectoryObject
                {
                    Kind = Fields[0],
                    Name = Fields[1],
                    Sid = Fields[2],
                    Dn = "CN=" + Fields[1] + (Fields[0] == "computer" ? ",CN=Computers," : ",CN=Users,") + Data.Domain.Dn,
                    MemberOf = Fields[3].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(Group => "CN=" + Group.Trim() + ",CN=Users," + Data.Domain.Dn).ToArray(),
                    Password = Fields.Length > 4 ? Fields[4] : null,
                    ObjectClass = Fields[0] == "group" ? new[] { "top", "group" }
                        : Fields[0] == "computer" ? new[] { "top", "person", "organizationalPerson", "user", "computer" }
                        : new[] { "top", "person", "organizationalPerson", "user" },
                    ObjectCategory = Fields[0] == "group" ? "Group" : Fields[0] == "computer" ? "Computer" : "Person",
                });
            }

            return Data;
        }

        public DirectoryObject FindBySid(string Sid)
        {
            return Objects.Concat(new[] { Domain }).FirstOrDefault(Entry => string.Equals(Entry.Sid, Sid, StringComparison.OrdinalIgnoreCase));
        }

        public DirectoryObject FindByDn(string Dn)
        {
            return Objects.Concat(new[] { Domain }).FirstOrDefault(Entry => string.Equals(Entry.Dn, Dn, StringComparison.OrdinalIgnoreCase));
        }
    }
}
