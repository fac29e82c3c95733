// Stands in for the WeEngine shared library: chart ("portrait") data of a play's report.
using System.Collections.Generic;

namespace WeEngine.CommonDto.PortraitDto
{
    /// <summary>Scores per round, and per behaviour tag of the two tag groups (setting SIGONGWULITAG).</summary>
    public class RoundScoreDto
    {
        public List<decimal> ScoreInfos { get; set; }

        public List<TagScoreDto> SiGongInfos { get; set; }

        public List<TagScoreDto> WuLiInfos { get; set; }
    }

    /// <summary>One tag's percentage scores, round by round.</summary>
    public class TagScoreDto
    {
        public string Name { get; set; }

        public List<decimal> TagScoreInfos { get; set; }
    }

    /// <summary>A tag's score in one round, as the engine stores it (JSON in CampPlayScoreInfo.BehaviorTagScoreInfo).</summary>
    public class TagScoreInfo
    {
        public string TagNo { get; set; }

        public decimal TotalScore { get; set; }

        public decimal SystemScore { get; set; }

        public decimal CorrectionScore { get; set; }
    }

    /// <summary>Chart data of one round: the tree of its flows and the scene path of each started flow.</summary>
    public class TrainingRoundInfoDto
    {
        public TrainingRoundInfoDto(int roundIndex)
        {
            RoundIndex = roundIndex;
        }

        public int RoundIndex { get; set; }

        public List<TrainingInfoDto> Infos { get; set; } = new List<TrainingInfoDto>();

        public List<FcFlowInfoDto> FcFlowInfos { get; set; } = new List<FcFlowInfoDto>();

        public void AddFcFlowInfo(FcFlowInfoDto fcFlow)
        {
            FcFlowInfos.Add(fcFlow);
        }
    }

    /// <summary>A node of the round/flow/scene tree shown on the big screen.</summary>
    public class TrainingInfoDto
    {
        public TrainingInfoDto(string name, string id, bool isStart)
        {
            Name = name;
            Id = id;
            IsStart = isStart;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsStart { get; set; }

        public List<TrainingInfoDto> Children { get; set; } = new List<TrainingInfoDto>();
    }

    /// <summary>A started scene flow and the scenes it went through, in order.</summary>
    public class FcFlowInfoDto
    {
        public FcFlowInfoDto(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public List<PointDto> FlowInfos { get; set; } = new List<PointDto>();
    }

    public class PointDto
    {
        public PointDto(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
