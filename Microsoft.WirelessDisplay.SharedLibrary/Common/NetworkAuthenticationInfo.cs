/*
 * Network authentication kinds, numbered from zero in declared order: None is 0, Wpa3Sae 11.
 */
namespace Microsoft.WirelessDisplay.SharedLibrary.Common
{
    public enum NetworkAuthenticationInfo
    {
        None,
        Unknown,
        Open80211,
        SharedKey80211,
        Wpa,
        WpaPsk,
        WpaNone,
        Rsna,
        RsnaPsk,
        Ihv,
        Wpa3,
        Wpa3Sae,
    }
}
