using System.Collections.Generic;

namespace WeOnlineApp.BaseSystem.Query.Dto
{
    /// <summary>
    /// The scene paths of a play, cached so the scene list is rebuilt only when hasChange is set.
    /// </summary>
    public class ScenePathDto
    {
        public bool hasChange { get; set; }

        public List<string> PathList { get; set; }
    }
}
