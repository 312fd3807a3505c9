/*
 * Declares the feature switches the player asks of a build, plus an optional hook that can replace
 * a content file's license-acquisition address.
 */
using Garteria;

namespace DLPlayer
{
    public interface IDLFreatures : ICommonFeatures
    {
        bool AcceptNonDRM { get; }
        bool HideFileListFromLauncher { get; }
        bool AcceptWmvPyv { get; }

        bool CanChangeWmvToWswmv { get; }

        bool IsValidLaUrl(string la_url);
    }

    public interface ILaUrlOverride
    {
        bool GetLaUrlOverride(ref string override_url, string la_url, string content_distributor, string cid);
    }
}
