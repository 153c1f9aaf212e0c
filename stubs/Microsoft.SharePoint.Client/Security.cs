// Replacement for the SharePoint client object model: role assignments, role definitions, users
// and groups, read from the SharePoint stand-in's tenant file (Tenant.cs).
namespace Microsoft.SharePoint.Client
{
    public enum RoleType
    {
        None = 0,
        Guest = 1,
        Reader = 2,
        Contributor = 3,
        WebDesigner = 4,
        Administrator = 5,
        Editor = 6
    }

    public sealed class RoleAssignment : ClientObject
    {
        internal RoleAssignment(ClientRuntimeContext context, AssignmentData data, WebData web) : base(context)
        {
            Member = Principal.Create(context, web.FindPrincipal(data.Principal), web);
            RoleDefinitionBindings = new RoleDefinitionBindingCollection(context,
                data.Roles.Select(name => new RoleDefinition(context, name, web.Site.RoleDefinitions.GetValueOrDefault(name))));
        }

        public Principal Member { get; }
        public RoleDefinitionBindingCollection RoleDefinitionBindings { get; }
    }

    public sealed class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        internal RoleAssignmentCollection(ClientRuntimeContext context, IEnumerable<AssignmentData> assignments, WebData web)
            : base(context, assignments.Select(a => new RoleAssignment(context, a, web)))
        {
        }
    }

    public sealed class RoleDefinition : ClientObject
    {
        internal RoleDefinition(ClientRuntimeContext context, string name, RoleType kind) : base(context)
        {
            Name = name;
            RoleTypeKind = kind;
        }

        public string Name { get; }
        public RoleType RoleTypeKind { get; }
    }

    public sealed class RoleDefinitionBindingCollection : ClientObjectCollection<RoleDefinition>
    {
        internal RoleDefinitionBindingCollection(ClientRuntimeContext context, IEnumerable<RoleDefinition> roles) : base(context, roles)
        {
        }
    }

    public abstract class Principal : ClientObject
    {
        private protected Principal(ClientRuntimeContext context, PrincipalData data) : base(context) => Data = data;

        private protected PrincipalData Data { get; }

        public int Id => Data.Id;
        public string Title => Data.Title;
        public string LoginName => Data.LoginName;
        public Utilities.PrincipalType PrincipalType => Data.PrincipalType;

        internal static Principal Create(ClientRuntimeContext context, PrincipalData data, WebData web) =>
            web.Site.Groups.Contains(data) ? new Group(context, data, web) : new User(context, data);
    }

    public sealed class User : Principal
    {
        internal User(ClientRuntimeContext context, PrincipalData data) : base(context, data)
        {
        }
    }

    public sealed class Group : Principal
    {
        private readonly WebData web;

        internal Group(ClientRuntimeContext context, PrincipalData data, WebData web) : base(context, data) => this.web = web;

        public UserCollection Users => new(Context, Data.Users.Select(login => new User(Context, web.FindPrincipal(login))));
    }

    public sealed class UserCollection : ClientObjectCollection<User>
    {
        internal UserCollection(ClientRuntimeContext context, IEnumerable<User> users) : base(context, users)
        {
        }
    }
}

namespace Microsoft.SharePoint.Client.Utilities
{
    [Flags]
    public enum PrincipalType
    {
        None = 0,
        User = 1,
        DistributionList = 2,
        SecurityGroup = 4,
        SharePointGroup = 8,
        All = 15
    }
}
