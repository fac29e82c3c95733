// Stands in for the WeEngine shared library: the package data the data center serves.
using System.Collections.Generic;
using WeEngine.ModelInfo;

namespace WeEngine.CommonDto.WeInfo
{
    /// <summary>A scenario package as listed by the data center.</summary>
    public class WePackageDto
    {
        public string Id { get; set; }

        public string PackageName { get; set; }

        public string EngineModelType { get; set; }

        public string EngineModelName { get; set; }

        public bool AssessAuto { get; set; }

        /// <summary>Package variables (text the engine reads).</summary>
        public string Variable { get; set; }

        public List<WeRoleDto> AllRoles { get; set; }
    }

    /// <summary>A package with its scenes, guides, behaviours and behaviour tags.</summary>
    public class WePackageDetailDto : WePackageDto
    {
        public List<SceneModel> Scenes { get; set; }

        public List<GuideModel> Guides { get; set; }

        public List<BehaviorModel> Behaviors { get; set; }

        public List<WeBehaviorTagDto> BehaviorTags { get; set; }
    }

    public class WeRoleDto
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    public class WeBehaviorTagDto
    {
        public string TagNo { get; set; }

        public string TagName { get; set; }
    }
}
