using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Serilog;
using SharepointToolbox.Core.Events;
using SharepointToolbox.Core.Models;
using SharepointToolbox.Localization;

namespace SharepointToolbox.ViewModels;

/// <summary>
/// A tab's operation: RunCommand runs RunOperationAsync (never twice at once), CancelCommand
/// cancels it, and its progress and outcome show in ProgressValue and StatusMessage.
/// </summary>
public abstract partial class FeatureViewModelBase : ObservableObject
{
    private readonly ModuleId? _moduleId;
    private CancellationTokenSource? _cts;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RunCommand))]
    private bool _isRunning;

    /// <summary>Percent done; 0 while the total is unknown.</summary>
    [ObservableProperty] private int _progressValue;
    [ObservableProperty] private string _statusMessage = string.Empty;

    protected FeatureViewModelBase() : this(null, new LocalizationService())
    {
    }

    protected FeatureViewModelBase(ModuleId moduleId, ILocalizationService loc) : this((ModuleId?)moduleId, loc)
    {
    }

    private FeatureViewModelBase(ModuleId? moduleId, ILocalizationService loc)
    {
        _moduleId = moduleId;
        Loc = loc;
        RunCommand = new AsyncRelayCommand(RunAsync, () => !IsRunning);
        CancelCommand = new RelayCommand(() => _cts?.Cancel());
        WeakReferenceMessenger.Default.Register<TenantSwitchedMessage>(this,
            (recipient, message) => ((FeatureViewModelBase)recipient).OnTenantSwitched(message.Value));
    }

    public ILocalizationService Loc { get; }

    public IAsyncRelayCommand RunCommand { get; }
    public IRelayCommand CancelCommand { get; }

    /// <summary>Receives the path of each report the tab writes, for the shell to open.</summary>
    public Action<string>? ReportReady { get; set; }

    protected abstract Task RunOperationAsync(CancellationToken ct, IProgress<OperationProgress> progress);

    protected virtual void OnTenantSwitched(TenantProfile profile)
    {
    }

    /// <summary>
    /// Runs a change made outside an operation, such as a setting; when it is done, the calling
    /// property is raised again and the message shown.
    /// </summary>
    protected void TrackLocal(Func<Task> change, string message, [CallerMemberName] string? propertyName = null) =>
        _ = TrackAsync(change, message, propertyName);

    private async Task TrackAsync(Func<Task> change, string message, string? propertyName)
    {
        try
        {
            await change();
            StatusMessage = message;
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error: {ex.Message}";
            Log.Error(ex, "Change of {Property} failed", propertyName);
        }
        OnPropertyChanged(propertyName);
    }

    private async Task RunAsync()
    {
        _cts = new CancellationTokenSource();
        IsRunning = true;
        ProgressValue = 0;
        try
        {
            await RunOperationAsync(_cts.Token, new ProgressHandler(this));
        }
        catch (OperationCanceledException)
        {
            StatusMessage = "Cancelled.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error: {ex.Message}";
            Log.Error(ex, "{Module} operation failed", _moduleId?.ToString() ?? GetType().Name);
        }
        finally
        {
            IsRunning = false;
            _cts.Dispose();
            _cts = null;
        }
    }

    /// <summary>
    /// Applies each report at once, on the reporting thread, so the status never lags the work.
    /// </summary>
    private sealed class ProgressHandler : IProgress<OperationProgress>
    {
        private readonly FeatureViewModelBase _owner;

        public ProgressHandler(FeatureViewModelBase owner) => _owner = owner;

        public void Report(OperationProgress value)
        {
            _owner.ProgressValue = value.Total > 0 ? (int)(value.Current * 100L / value.Total) : 0;
            _owner.StatusMessage = value.Message;
        }
    }
}
