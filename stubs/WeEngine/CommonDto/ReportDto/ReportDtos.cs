// Stands in for the WeEngine shared library: the scene part of a play's report.
using System.Collections.Generic;
using WeEngine.ModelInfo;
using WeEngine.Packages;

namespace WeEngine.CommonDto.ReportDto
{
    /// <summary>The scenes run in one round.</summary>
    public class ReportRoundSceneDto
    {
        public int RoundIndex { get; set; }

        public List<ReportSceneDto> SceneInfos { get; set; }
    }

    /// <summary>A package scene with its run-time variables and the behaviours taken in it.</summary>
    public class ReportSceneDto : SceneModel
    {
        public ReportSceneDto()
        {
        }

        public ReportSceneDto(SceneModel scene)
        {
            Id = scene.Id;
            Name = scene.Name;
            Path = scene.Path;
            Description = scene.Description;
            GuideNos = scene.GuideNos;
            Variables = scene.Variables;
        }

        /// <summary>The director's line for the scene.</summary>
        public string InstructorTS { get; set; }

        public List<BehaviorDto> Behaviors { get; set; }
    }

    /// <summary>A behaviour taken in a scene.</summary>
    public class BehaviorDto
    {
        public BehaviorDto(BehaviorDataNode behavior)
        {
            Id = behavior.Id;
            Path = behavior.Path;
            Name = behavior.Name;
        }

        public string Id { get; set; }

        public string Path { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
