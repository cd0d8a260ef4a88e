// Framework namespaces that game files import but take no type from.
namespace ObveRio.Creator.AdvancedAudio { }
namespace ObveRio.Creator.Base { }
namespace ObveRio.Creator.Helpers { }
namespace ObveRio.Creator.Input { }
namespace ObveRio.Creator.Managers { }
namespace ObveRio.Creator.Parallax { }
namespace ObveRio.Creator.ResolutionManager { }
namespace ObveRio.Creator.SoundManagement { }
