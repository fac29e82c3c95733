// Stands in for the WeEngine shared library: scene, guide and behaviour models of a package.
using System.Collections;

namespace WeEngine.ModelInfo
{
    public class SceneModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>Unique place of the scene in the package tree.</summary>
        public string Path { get; set; }

        public string Description { get; set; }

        /// <summary>Guide ids, comma separated.</summary>
        public string GuideNos { get; set; }

        public Hashtable Variables { get; set; }
    }

    public class GuideModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Content { get; set; }
    }

    public class BehaviorModel
    {
        public string Id { get; set; }

        public string Path { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
