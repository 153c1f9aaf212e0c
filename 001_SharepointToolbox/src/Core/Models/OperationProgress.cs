/*
 * Progress step, total and message; Indeterminate zeroes both counts.
 */
namespace SharepointToolbox.Core.Models;

public record OperationProgress(int Current, int Total, string Message)
{
    public static OperationProgress Indeterminate(string message) => new(0, 0, message);
}
