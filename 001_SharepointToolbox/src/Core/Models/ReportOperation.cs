/*
 * Names the operation a report ran, for the report's header.
 */
namespace SharepointToolbox.Core.Models;

public enum ReportOperation
{
    PermissionsScan,
    SearchFiles,
    DuplicatesScan
}
