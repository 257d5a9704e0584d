// Marks the Unity stand-in as an engine assembly (its types clone field by field).
[assembly: UnityEngine.EngineAssembly]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Mirror")]
