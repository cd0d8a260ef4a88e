// Imported by TestOptionsDialogScreenEngine; no type of the game lives in it.
namespace ObveRio.LinkedMask.UI { }
