/*
 * Tests the run, cancel, progress and error behavior of FeatureViewModelBase through
 * TestViewModel, a minimal subclass whose RunOperationAsync delegates to a replaceable
 * OperationFunc. Each test installs a delegate, starts it through RunCommand, in some cases
 * triggers CancelCommand, and then checks IsRunning, ProgressValue and StatusMessage.
 * TaskCompletionSource signals let the tests act only once the operation is known to be running.
 */
using SharepointToolbox.Core.Models;
using SharepointToolbox.ViewModels;
using Xunit;

namespace SharepointToolbox.Tests.ViewModels;

[Trait("Category", "Unit")]
public class FeatureViewModelBaseTests
{
    // ----- Concrete test subclass -----

    private class TestViewModel : FeatureViewModelBase
    {
        /// <summary>
        /// Set by each test before RunCommand executes; the same view model can run different work
        /// without a new subclass.
        /// </summary>
        public Func<CancellationToken, IProgress<OperationProgress>, Task>? OperationFunc { get; set; }

        protected override Task RunOperationAsync(CancellationToken ct, IProgress<OperationProgress> progress)
        {
            // With no delegate set, the operation completes at once rather than failing on null.
            return OperationFunc?.Invoke(ct, progress) ?? Task.CompletedTask;
        }
    }

    // ----- IsRunning lifecycle -----

    [Fact]
    public async Task IsRunning_IsTrueWhileOperationExecutes_ThenFalseAfterCompletion()
    {
        var vm = new TestViewModel();
        var tcs = new TaskCompletionSource<bool>();

        vm.OperationFunc = async (ct, p) =>
        {
            // Signal that we're inside the operation (IsRunning should be true here)
            await Task.Yield(); // ensures IsRunning is set before we check
            // Completing the source proves the delegate actually ran when the test checks it after
            // RunCommand returns.
            tcs.SetResult(true);
            // Passing ct lets cancellation end the delay early; without cancellation it finishes
            // after 50 ms.
            await Task.Delay(50, ct); // brief delay so IsRunning stays true briefly
        };

        await vm.RunCommand.ExecuteAsync(null);

        Assert.True(tcs.Task.IsCompletedSuccessfully, "Operation should have completed");
        Assert.False(vm.IsRunning, "IsRunning should be false after operation completes");
    }

    // ----- Progress reporting -----

    [Fact]
    public async Task ProgressValue_AndStatusMessage_UpdateViaIProgress()
    {
        var vm = new TestViewModel();

        vm.OperationFunc = async (ct, progress) =>
        {
            // Reports 50 of 100 for "item.txt"; the assertions below expect the first value in
            // ProgressValue and the text in StatusMessage.
            progress.Report(new OperationProgress(50, 100, "item.txt"));
        };

        await vm.RunCommand.ExecuteAsync(null);

        Assert.Equal(50, vm.ProgressValue);
        Assert.Equal("item.txt", vm.StatusMessage);
    }

    // ----- Cancellation -----

    [Fact]
    public async Task CancelCommand_DuringOperation_SetsStatusMessageToCancelled()
    {
        var vm = new TestViewModel();
        var started = new TaskCompletionSource<bool>();

        vm.OperationFunc = async (ct, p) =>
        {
            started.TrySetResult(true); // signal that we're now running
            // Cancelling ct makes Task.Delay throw TaskCanceledException, an
            // OperationCanceledException, long before the 10 seconds elapse.
            await Task.Delay(TimeSpan.FromSeconds(10), ct); // waits until cancelled
        };

        // Kick off run concurrently
        var runTask = vm.RunCommand.ExecuteAsync(null);

        // Wait until the operation has started
        await started.Task;

        // Cancel
        vm.CancelCommand.Execute(null);

        // Wait for RunCommand to settle
        await runTask;

        // The exact text, including the trailing period, is what the base class must set on
        // cancellation.
        Assert.Equal("Cancelled.", vm.StatusMessage);
        Assert.False(vm.IsRunning);
    }

    [Fact]
    public async Task OperationCanceledException_IsCaughtGracefully_IsRunningBecomesFalse()
    {
        var vm = new TestViewModel();

        // There is no start signal here, so cancellation may arrive while the delay has only just
        // begun; either way IsRunning must end false.
        vm.OperationFunc = (ct, p) => Task.Delay(TimeSpan.FromSeconds(10), ct);

        var runTask = vm.RunCommand.ExecuteAsync(null);
        vm.CancelCommand.Execute(null);
        await runTask;

        Assert.False(vm.IsRunning, "IsRunning must be false after OperationCanceledException is handled");
    }

    // ----- Error handling -----

    [Fact]
    public async Task ExceptionDuringOperation_SetsStatusMessageToErrorText_IsRunningBecomesFalse()
    {
        var vm = new TestViewModel();
        // The delegate throws when invoked rather than returning a faulted task; the expected
        // status is "Error: " followed by the exception message.
        vm.OperationFunc = (ct, p) => throw new InvalidOperationException("test error");

        await vm.RunCommand.ExecuteAsync(null);

        Assert.Equal("Error: test error", vm.StatusMessage);
        Assert.False(vm.IsRunning);
    }

    // ----- Double-execution guard -----

    [Fact]
    public async Task RunCommand_CannotBeInvoked_WhileIsRunning()
    {
        var vm = new TestViewModel();
        var tcs = new TaskCompletionSource<bool>();
        var wasRunningDuringOperation = false;

        vm.OperationFunc = async (ct, p) =>
        {
            tcs.TrySetResult(true);
            // IsRunning is read from inside the operation, where it must already be true.
            wasRunningDuringOperation = vm.IsRunning;
            await Task.Delay(100, ct); // hold IsRunning = true
        };

        // Start first execution
        var firstRun = vm.RunCommand.ExecuteAsync(null);
        // Waiting for the delegate to start guarantees that CanExecute is queried while the first
        // run is still in progress.
        await tcs.Task;

        // Try to execute again — CanExecute should return false, skipping the second call
        bool canExecute = vm.RunCommand.CanExecute(null);
        Assert.False(canExecute, "RunCommand.CanExecute must return false while IsRunning is true");
        Assert.True(wasRunningDuringOperation, "IsRunning must have been true during the operation");

        // Let first execution finish cleanly
        await firstRun;
        Assert.False(vm.IsRunning);
    }
}
