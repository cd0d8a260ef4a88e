/*
 * Lists game fonts by number; Pixel, value 0, is the sole entry.
 */
namespace ObveRio.LinkedMask {
    public enum GameFont {
        Pixel = 0
    }
}
