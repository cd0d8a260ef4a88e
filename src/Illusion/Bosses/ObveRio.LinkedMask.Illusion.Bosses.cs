// Imported by the Tower 2 boss screen engines; no type of the game lives in it.
namespace ObveRio.LinkedMask.Illusion.Bosses { }
