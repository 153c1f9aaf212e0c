namespace SharepointToolbox.Authentication;

/// <summary>
/// How a profile signs in: as the user (through the Windows broker, or the system browser when it
/// is turned off), as the app with its certificate, or by device code.
/// </summary>
public enum AuthMethod
{
    Interactive,
    ClientCredentials,
    DeviceCode
}
