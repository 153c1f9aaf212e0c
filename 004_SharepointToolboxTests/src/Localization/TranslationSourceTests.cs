using System.ComponentModel;
using System.Globalization;
using SharepointToolbox.Localization;
using Xunit;

namespace SharepointToolbox.Tests.Localization;

/// <summary>
/// Unit tests for the TranslationSource singleton: property change notification, indexer
/// and culture-switch behavior. Pure translation logic — no DI container, no UI thread.
/// </summary>
[Trait("Category", "Unit")]
public class TranslationSourceTests : IDisposable
{
    private readonly CultureInfo _savedCulture;
    private readonly CultureInfo _savedUi;

    public TranslationSourceTests()
    {
        // Culture is process state shared between tests; it is saved here and restored in Dispose.
        _savedCulture = CultureInfo.CurrentCulture;
        _savedUi = CultureInfo.CurrentUICulture;
    }

    public void Dispose()
    {
        // The singleton's own culture is also the default of every thread, so it is restored too.
        TranslationSource.Instance.CurrentCulture = _savedUi;
        CultureInfo.CurrentCulture = _savedCulture;
        CultureInfo.CurrentUICulture = _savedUi;
    }

    [Fact]
    public void Instance_IsSameInstance_OnMultipleAccesses()
    {
        // The singleton is shared by every test, so Dispose restores the culture it was given.
        var a = TranslationSource.Instance;
        var b = TranslationSource.Instance;
        Assert.Same(a, b);
    }

    [Fact]
    public void Indexer_ReturnsEnString_ForEnCulture()
    {
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        CultureInfo.CurrentUICulture = new CultureInfo("en-US");

        // "common_ok" must resolve to "OK" under en-US.
        var resolved = TranslationSource.Instance["common_ok"];

        Assert.Equal("OK", resolved);
    }

    [Fact]
    public void Indexer_ReturnsFrOrFallback_AfterSwitchToFrFR()
    {
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        var source = TranslationSource.Instance;

        // Pre-check: en + indexer returns the en string (sanity guard so the FR-after-switch
        // assertion below cannot pass falsely if the test ordering shifts).
        var preChangeResolved = source["common_ok"];
        Assert.Equal("OK", preChangeResolved);

        // Setting the source's own culture, not the thread culture, drives the lookup.
        source.CurrentCulture = new CultureInfo("fr-FR");

        var resolved = source["common_ok"];

        // Either the FR translation or the EN fallback is acceptable; a [key] marker is not.
        var allowed = new[] { "OK", "Valider" };
        // A missing French entry may fall back to English, but must never yield the bracketed key.
        Assert.Contains(resolved, allowed);
    }

    [Fact]
    public void Indexer_ReturnsBracketedKey_ForMissingKey()
    {
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        CultureInfo.CurrentUICulture = new CultureInfo("en-US");

        var resolved = TranslationSource.Instance["__nonexistent_test_key__"];

        // Missing keys come back wrapped in square brackets instead of throwing or returning
        // empty.
        Assert.Equal("[__nonexistent_test_key__]", resolved);
    }

    [Fact]
    public void ChangingCurrentCulture_FiresPropertyChanged_WithEmptyPropertyName()
    {
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        var source = TranslationSource.Instance;
        PropertyChangedEventArgs? captured = null;
        // The handler is removed again, since the instance is a singleton.
        PropertyChangedEventHandler handler = (_, e) => captured = e;
        source.PropertyChanged += handler;

        source.CurrentCulture = new CultureInfo("fr-FR");
        source.PropertyChanged -= handler;

        Assert.NotNull(captured);
        // An empty property name tells WPF bindings that every indexed string changed, not one
        // property.
        Assert.Equal(string.Empty, captured!.PropertyName);
    }

    [Fact]
    public void SettingSameCulture_DoesNotFirePropertyChanged()
    {
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        var source = TranslationSource.Instance;
        // This precondition holds only if the shared instance's culture is en-US at this point.
        Assert.Equal(new CultureInfo("en-US"), source.CurrentCulture);

        int firedCount = 0;
        PropertyChangedEventHandler handler = (_, _) => firedCount++;
        source.PropertyChanged += handler;

        // An equal but distinct CultureInfo must still count as unchanged, so equality, not
        // reference, is compared.
        source.CurrentCulture = new CultureInfo("en-US");
        source.PropertyChanged -= handler;

        Assert.Equal(0, firedCount);
    }
}
