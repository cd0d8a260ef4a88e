/*
 * Lists game languages by number; English, value 0, is the sole entry.
 */
namespace ObveRio.LinkedMask {
    public enum GameLanguage {
        English = 0,
    }
}
