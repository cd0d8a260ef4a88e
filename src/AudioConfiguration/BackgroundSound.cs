/*
 * Names background sounds; TitleScreenWind, value 0, is the only entry.
 */
namespace ObveRio.LinkedMask.AudioConfiguration {
    public enum BackgroundSound {
        TitleScreenWind = 0
    }
}
