// Stand-in for the GILES level editor: the transform handle's current tool (state only).
using UnityEngine;

namespace GILES
{
    public enum Tool { None, Position }

    public class pb_SelectionHandle : pb_MonoBehaviourSingleton<pb_SelectionHandle>
    {
        public Tool tool { get; private set; } = Tool.Position;

        public void SetTool(Tool tool)
        {
            this.tool = tool;
        }
    }
}
