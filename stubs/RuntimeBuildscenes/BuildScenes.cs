// Stand-in for RuntimeBuildscenes: the list of scenes in the build, in build order, readable at runtime.
using System.Linq;
using UnityEngine.SceneManagement;

namespace RuntimeBuildscenes
{
    public sealed class BuildSceneRecord
    {
        internal BuildSceneRecord(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class BuildScenes
    {
        /// <summary>Read from the scenes the host has registered, so later registrations show up.</summary>
        public static BuildSceneRecord[] Records => SceneManager.BuildSceneNames.Select(n => new BuildSceneRecord(n)).ToArray();
    }
}
