/*
 * Feature interfaces shared with the player: the common switches, an aspect-ratio override chosen
 * from the license address and video size, and a play-speed range with its preset choices.
 */
using Microsoft.SilverlightMediaFramework.Core.Media;

namespace Garteria
{
    public interface ICommonFeatures
    {
        bool CanChangePlaySpeed { get; }
        bool CanUseMultiLanguage { get; }
    }

    public interface IFixAspectRatio
    {
        System.Tuple<int, int> GetOverrideAspectRatio(string la_url, int width, int height);
    }

    public interface IPlaySpeedControl
    {
        decimal Minimum { get; }
        decimal Maximum { get; }
        decimal[] ComboItems { get; }
    }
}
