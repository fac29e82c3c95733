// Stands in for the WeEngine shared library: the package tree (package -> rounds -> blocks -> flows ->
// flow nodes -> scenes -> behaviours). The data center serves the full tree of a package; the engine
// writes a group's running tree (ids, run state, variables) into CampPlayInfo.RunningInfo.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace WeEngine.Packages
{
    public abstract class DataNode
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        /// <summary>The node has been reached in the run.</summary>
        public bool IsStart { get; set; }

        /// <summary>The node has been finished in the run.</summary>
        public bool IsEnd { get; set; }

        /// <summary>Fills what this running node lacks from the same node of the full package tree.</summary>
        protected virtual void MergeFrom(DataNode full)
        {
            Name ??= full.Name;
            Path ??= full.Path;
        }

        /// <summary>
        /// The nodes of <paramref name="full"/> in its order: the running node of the same id merged,
        /// or a copy of the package node (not reached); running nodes the package lacks are kept at the end.
        /// </summary>
        protected static List<T> MergeList<T>(List<T> run, List<T> full) where T : DataNode
        {
            if (full == null) return run;
            var result = new List<T>();
            foreach (var f in full)
            {
                var r = run?.FirstOrDefault(a => a.Id == f.Id);
                r?.MergeFrom(f);
                result.Add(r ?? JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(f)));
            }
            if (run != null) result.AddRange(run.Where(a => full.All(f => f.Id != a.Id)));
            return result;
        }
    }

    public abstract class DataNode<TChild> : DataNode where TChild : DataNode
    {
        public List<TChild> Children { get; set; } = new List<TChild>();

        protected override void MergeFrom(DataNode full)
        {
            base.MergeFrom(full);
            Children = MergeList(Children, ((DataNode<TChild>)full).Children);
        }
    }

    /// <summary>Root of a package tree; in running info <see cref="DataNode.Id"/> is the group (play) number.</summary>
    public class PackageDataNode : DataNode<RoundDataNode>
    {
        public string PackageNo { get; set; }

        /// <summary>Qualitative evaluation of the run.</summary>
        public string EvalQualitativeResult { get; set; }

        /// <summary>Scenes run so far, with their run-time variables and behaviours.</summary>
        public List<SceneDataNode> RunSceneInfos { get; set; } = new List<SceneDataNode>();

        /// <summary>Completes this running tree with the names, paths and unreached nodes of the package's full tree.</summary>
        public void MergeNode(PackageDataNode fullNode)
        {
            if (fullNode == null) return;
            PackageNo ??= fullNode.PackageNo;
            MergeFrom(fullNode);
        }
    }

    public class RoundDataNode : DataNode<BlockDataNode>
    {
        public int RoundIndex { get; set; }

        /// <summary>Scenes run in this round.</summary>
        public List<SceneDataNode> RunSceneInfos { get; set; } = new List<SceneDataNode>();

        protected override void MergeFrom(DataNode full)
        {
            base.MergeFrom(full);
            if (RoundIndex == 0) RoundIndex = ((RoundDataNode)full).RoundIndex;
        }
    }

    public class BlockDataNode : DataNode<FlowDataNode>
    {
    }

    /// <summary>A scene flow; its children are the flow's nodes.</summary>
    public class FlowDataNode : DataNode<FlowNodeDataNode>
    {
    }

    /// <summary>A node of a scene flow: the scenes it raises, then the next nodes.</summary>
    public class FlowNodeDataNode : DataNode<FlowNodeDataNode>
    {
        public List<SceneDataNode> SceneNodes { get; set; } = new List<SceneDataNode>();

        protected override void MergeFrom(DataNode full)
        {
            base.MergeFrom(full);
            SceneNodes = MergeList(SceneNodes, ((FlowNodeDataNode)full).SceneNodes);
        }
    }

    /// <summary>A scene; its children are the behaviours taken in it.</summary>
    public class SceneDataNode : DataNode<BehaviorDataNode>
    {
        /// <summary>Run-time values of the scene's variables.</summary>
        public Hashtable Variables { get; set; }

        /// <summary>A copy of the scene's variables; with <paramref name="withBehaviors"/> the values the
        /// behaviours taken set are laid over them in order.</summary>
        public Hashtable GetVariables(bool withBehaviors)
        {
            var result = Variables == null ? new Hashtable() : new Hashtable(Variables);
            if (withBehaviors && Children != null)
                foreach (var behavior in Children.Where(a => a.Variables != null))
                    foreach (DictionaryEntry e in behavior.Variables)
                        result[e.Key] = e.Value;
            return result;
        }
    }

    public class BehaviorDataNode : DataNode
    {
        /// <summary>Variable values the behaviour set.</summary>
        public Hashtable Variables { get; set; }
    }
}
