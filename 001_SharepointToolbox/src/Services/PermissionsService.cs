using Microsoft.SharePoint.Client;
using SharepointToolbox.Core.Helpers;
using SharepointToolbox.Core.Models;

namespace SharepointToolbox.Services;

public partial class PermissionsService : IPermissionsService
{
    /// <summary>
    /// Builds a flat list of entries for the site and, optionally, for its lists and folders. Each
    /// object needs its own ExecuteQueryAsync round trip.
    /// </summary>
    public async Task<IReadOnlyList<PermissionEntry>> ScanSiteAsync(
        Microsoft.SharePoint.Client.ClientContext ctx,
        ScanOptions options,
        IProgress<OperationProgress>? progress,
        CancellationToken ct)
    {
        var entries = new List<PermissionEntry>();

        // Site level
        var web = ctx.Web;
        ctx.Load(web, w => w.Title, w => w.Url, w => w.HasUniqueRoleAssignments);
        // Member and bindings are loaded together with the assignments, so ExtractPermissionsAsync
        // can read them without another load.
        ctx.Load(web.RoleAssignments, ras => ras.Include(ra => ra.Member, ra => ra.RoleDefinitionBindings));
        await ctx.ExecuteQueryAsync();

        entries.AddRange(await ExtractPermissionsAsync(
            ctx, web, "Site", web.Title, web.Url, options, progress, ct));

        // Lists / libraries
        if (options.IncludeLists)
        {
            var lists = web.Lists;
            ctx.Load(lists, ls => ls.Include(l => l.Title, l => l.DefaultViewUrl, l => l.HasUniqueRoleAssignments, l => l.Hidden, l => l.BaseTemplate, l => l.RoleAssignments));
            await ctx.ExecuteQueryAsync();

            // Hidden lists and BaseTemplate 109 are skipped. The total is counted from the same
            // filter, so progress ends at total.
            var nonSystem = lists.Where(l => !l.Hidden && l.BaseTemplate != 109);
            var total = nonSystem.Count();
            var scanned = 0;

            foreach (var list in nonSystem)
            {
                ct.ThrowIfCancellationRequested();
                scanned++;
                progress?.Report(new OperationProgress(Current: scanned, Total: total, Message: $"Scanning lists ({scanned}/{total})..."));

                // Lists that inherit permissions are skipped unless IncludeInherited is set.
                if (list.HasUniqueRoleAssignments || options.IncludeInherited)
                {
                    ctx.Load(list.RoleAssignments, ras => ras.Include(ra => ra.Member, ra => ra.RoleDefinitionBindings));
                    await ctx.ExecuteQueryAsync();

                    // DefaultViewUrl is server-relative, so the scheme and host of the web URL are
                    // prefixed.
                    var listUrl = new Uri(web.Url).GetLeftPart(UriPartial.Authority) + list.DefaultViewUrl;
                        entries.AddRange(await ExtractPermissionsAsync(
                            ctx, list, "List", list.Title, listUrl, options, null, ct));
                }
            }
        }

        // Folders
        if (options.ScanFolders)
        {
            var folderEntries = await ScanFoldersAsync(ctx, web, options, progress, ct);
            entries.AddRange(folderEntries);
        }

        return entries;
    }

    /// <summary>
    /// Produces one entry per role assignment, plus one per user of a group when
    /// IncludeGroupMembers is set. An assignment's entry is granted "Direct" and a member's
    /// "Group: <title>"; each is inherited or unique as its object.
    /// </summary>
    private async Task<IEnumerable<PermissionEntry>> ExtractPermissionsAsync(
        Microsoft.SharePoint.Client.ClientContext ctx,
        Microsoft.SharePoint.Client.SecurableObject securable,
        string objectType,
        string title,
        string url,
        ScanOptions options,
        IProgress<OperationProgress>? progress,
        CancellationToken ct)
    {
        var entries = new List<PermissionEntry>();

        foreach (var ra in securable.RoleAssignments)
        {
            var member = ra.Member;
            var roleDefs = ra.RoleDefinitionBindings;
            var roleNames = new List<string>();
            var grantsAdmin = false;

            foreach (var r in roleDefs)
            {
                roleNames.Add(r.Name);
                if (r.RoleTypeKind == Microsoft.SharePoint.Client.RoleType.Administrator)
                    grantsAdmin = true;
            }

            // "Limited Access only" takes precedence over "Grants admin". It applies only when
            // FlagLimitedAccess is set and the sole binding is named "Limited Access".
            var auditFlags = options.FlagLimitedAccess && roleNames.Count == 1 && roleNames[0] == "Limited Access" ? "Limited Access only" :
                            grantsAdmin ? "Grants admin" : null;

            entries.Add(new PermissionEntry
            {
                ObjectType = objectType,
                Title = title,
                Url = url,
                Users = member?.Title ?? "Unknown",
                UserLogins = member?.LoginName ?? "",
                PrincipalType = ResolvePrincipalType(member),
                PermissionLevels = string.Join(", ", roleNames),
                GrantedThrough = "Direct",
                Source = "Site",
                IsInherited = !securable.HasUniqueRoleAssignments,
                HasUniquePermissions = securable.HasUniqueRoleAssignments,
                AuditFlags = auditFlags
            });

            // Group members
            if (options.IncludeGroupMembers && member is Microsoft.SharePoint.Client.Group group)
            {
                // Each group's users cost one more round trip.
                ctx.Load(group.Users);
                await ctx.ExecuteQueryAsync();

                foreach (var user in group.Users)
                {
                    // For group members, admin is judged by the role name "Full Control", not by
                    // RoleTypeKind as for the assignment itself, so the two flags can differ.
                    bool admin = roleNames.Contains("Full Control");
                    var flags = options.FlagLimitedAccess && roleNames.Count == 1 && roleNames[0] == "Limited Access" ? "Limited Access only" :
                               admin ? "Grants admin" : null;

                    entries.Add(new PermissionEntry
                    {
                        ObjectType = objectType,
                        Title = title,
                        Url = url,
                        Users = user.Title,
                        UserLogins = user.LoginName,
                        PrincipalType = ResolvePrincipalType(user),
                        PermissionLevels = string.Join(", ", roleNames),
                        GrantedThrough = $"Group: {group.Title}",
                        Source = "Site",
                        IsInherited = !securable.HasUniqueRoleAssignments,
                        HasUniquePermissions = securable.HasUniqueRoleAssignments,
                        AuditFlags = flags
                    });
                }
            }
        }

        return entries;
    }

    /// <summary>
    /// Site groups map to "Group" before PrincipalType is checked. A null principal or an unlisted
    /// type maps to "User".
    /// </summary>
    private static string ResolvePrincipalType(Microsoft.SharePoint.Client.Principal? p)
    {
        if (p is Microsoft.SharePoint.Client.Group)
            return "Group";
        if (p != null && PermissionEntryHelper.IsExternalUser(p.LoginName))
            return "EXTUSER";

        return p?.PrincipalType switch
        {
            Microsoft.SharePoint.Client.Utilities.PrincipalType.User => "User",
            Microsoft.SharePoint.Client.Utilities.PrincipalType.DistributionList => "DistributionList",
            Microsoft.SharePoint.Client.Utilities.PrincipalType.SecurityGroup => "SecurityGroup",
            Microsoft.SharePoint.Client.Utilities.PrincipalType.SharePointGroup => "SpGroup",
            _ => "User"
        };
    }
}
