// Stand-in for the game's engine, which is not available: the namespaces that the game imports
// but uses no type of. An empty namespace exists only inside the compilation that declares it,
// so src/TaskForce2.csproj compiles this file in.
namespace Microsoft.Xna.Framework.GamerServices { }
namespace Engine.Animation.API { }
namespace Engine.Avatars.API { }
namespace Engine.Collisions { }
namespace Engine.Collisions.API { }
namespace Engine.Effects { }
namespace Engine.Event { }
namespace Engine.Models { }
namespace Engine.Models.API { }
namespace Engine.Network { }
namespace Engine.Network.API { }
namespace Engine.Storage.API { }
