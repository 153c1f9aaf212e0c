namespace SharepointToolbox.Core.Models;

/// <summary>
/// Who ran which operation on which tenant, for a report's header; blank values are left out.
/// </summary>
public record ReportOptions(
    string OutputPath,
    string TenantUrl,
    string ProfileName,
    string AdminEmail,
    string OperatorName,
    string EntraAppName,
    string EntraAppId,
    string AuthMethod,
    string CertificateThumbprint,
    DateTimeOffset? CertificateExpiry,
    DateTimeOffset ExecutedAt,
    ReportOperation Operation,
    string ScannedUrl);
