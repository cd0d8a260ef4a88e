// Imported by TestCrusherScreenEngine; no type of the game lives in it.
namespace ObveRio.LinkedMask.Managers { }
