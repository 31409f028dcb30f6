/*
 * Whitelist that can be reset, loaded from a file (replacing by default) and matched against an
 * item string.
 */
namespace BelbeVia.Data
{
    public interface IWhitelistingEngine
    {
        bool IsInitialized { get; set; }

        string WhitelistUid { get; set; }

        void Initialize();

        void ResetToDefaults();

        void ImportWhitelistFromFile(string whitelistFile, bool replace = true);

        bool MatchItem(string item);
    }
}
