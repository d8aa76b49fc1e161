/*
 * A chain of build nodes linked through their exit ports. Each node does its work in BuildData and
 * then calls BuildNext. BuildNext hands the shared finalize data to the node on the other end of
 * the exit port and starts its BuildData. The callback runs only at a node whose exit port is not
 * connected, so it fires once, after the whole chain has run.
 */
using NORDEVEX.DungeonGenerator.ThemeNode;
using UnityEngine;
using XNode;

namespace NORDEVEX.DungeonGenerator.GeneratorNode
{
    [System.Serializable]
    public class Empty { }
    
    public class MapGeneratorNodeBase : Node
    {
        public delegate void CallBack();
        [Input]
        public Empty enter;
        [Output]
        public Empty exit;
        protected FinalizeData _finalizeData;
        public FinalizeData FinalizeData
        {
            get { return _finalizeData; }
        }
        public virtual void BuildData(CallBack callBack)
        {
            BuildNext(callBack);
        }

        public virtual void BuildNext(CallBack callBack)
        {
            NodePort exitPort = GetOutputPort(nameof(exit));
            if (exitPort.IsConnected == false)
            {
                if (callBack != null)
                { 
                    callBack();
                }
                return;
            }
            MapGeneratorNodeBase node = exitPort.Connection.node as MapGeneratorNodeBase;
            if (node != null)
            {
                // The next node gets the same finalize data object before its BuildData runs,
                // because BuildData reads _finalizeData right away.
                node._finalizeData = _finalizeData;
                node.BuildData(callBack);
            }
        }
    }
}
