/*
 * Integer enums used with the native library: ErrorCode and LogLevel values are cast to int when
 * crossing into it, so their numbers are what the library receives. Several members are aliases
 * sharing another member's value.
 */
using AOT;

namespace obrario
{
    public enum ErrorCode
    {
        kNotDefine = -1,
        kNoError = 0,
        /// <summary>
        /// Implicit numbering continues from kNoError, so kUninitialized is 1 and
        /// kTargetNotReachable, which both aliases below share, is 2.
        /// </summary>
        kUninitialized,
        kTargetNotReachable,
        kCannotStartDownload,
        kAliasAlreadyExists,
        kDownloadActive,
        kIdDoesNotExist,
        kFullGameUnlocked,
        kNoAvailableProduct,
        kAlreadyDisplayed,
        NO_INTERNET_CONNECTION = kTargetNotReachable,
        NoInternetConnection = kTargetNotReachable,
    }

    public enum LevelType
    {
        kLevelStory,
        kLevelBonus,
        kLevelChallenge,
        kLevelUnknown,
        normal = kLevelStory,
        regular = kLevelStory,
        universal_bonus = kLevelBonus,
        bonus = kLevelBonus,
        carousel = kLevelChallenge,
        challenge = kLevelChallenge,
    }

    public enum LevelMoment
    {
        kLevelBefore,
        kLevelAfter,
        before = kLevelBefore,
        Start = kLevelBefore,
        End = kLevelAfter,
    }

    public enum LevelDifficulty
    {
        kLevelEasy,
        kLevelMedium,
        kLevelHard
    }

    public enum LogLevel
    {
        kLogLevelNone = 0,
        kLogLevelFatal,
        kLogLevelError,
        kLogLevelWarn,
        kLogLevelInfo,
        kLogLevelDebug,
        kLogLevelAll
    }
}
