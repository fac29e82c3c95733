// Stands in for the WeEngine shared library: the request bodies of the engine's Run API.
using System.Collections.Generic;

namespace WeEngine.CommonDto
{
    /// <summary>Body of Engine/Run/Start: starts a package for the given groups (plays).</summary>
    public class RunStartPackageDto
    {
        public string PackageId { get; set; }

        public List<string> GroupNos { get; set; }

        public bool AutoNextRound { get; set; }

        public bool AssessAuto { get; set; }

        public List<string> AssessRoles { get; set; }

        public decimal RoundScore { get; set; }

        public string Variable { get; set; }

        /// <summary>MQTT client that receives the engine's pushes.</summary>
        public string TargetClientId { get; set; }
    }

    /// <summary>Body of Engine/Run/ReStart: resumes a group from its running info (JSON of a PackageDataNode).</summary>
    public class ReStartPackageDto
    {
        public string PackageId { get; set; }

        public string RunningInfo { get; set; }

        public bool AutoNextRound { get; set; }

        public string TargetClientId { get; set; }
    }

    /// <summary>A role's handling of a scene, sent by a player.</summary>
    public class RunOperationDto
    {
        public string GroupNo { get; set; }

        public string ScenePath { get; set; }

        public string BehaviorRole { get; set; }

        public string BehaviorWord { get; set; }
    }
}
