/*
 * Theme graph nodes that gather prop data: a group node collects the PropData of every
 * PropDataNode wired to its enter port.
 */
using System;
using System.Collections.Generic;
using NORDEVEX.DungeonGenerator.GeneratorNode;
using UnityEngine;
using XNode;

namespace NORDEVEX.DungeonGenerator.ThemeNode
{
	[Serializable]
	public class GroupPropDataNode : Node
	{
		[Input] public Empty enter;

		[Output(dynamicPortList = true)]
		public Empty output;

		public List<PropData> propData;

		/// <summary>
		/// Rebuilds the list on every call, replacing the serialized field; connections from other
		/// node types are ignored.
		/// </summary>
		public List<PropData> GetAllPropData()
		{
			propData = new List<PropData>();
			var outputs = GetPort(nameof(enter)).GetConnections();

			if (outputs.Count > 0)
			{
				foreach (var port in outputs)
				{
					var outputNode = port.node as PropDataNode;

					if (outputNode != null)
					{
						propData.Add(outputNode.propData);
					}
				}
			}

			return propData;
		}

		public override object GetValue(NodePort port)
		{
			return null;
		}
	}

	[Serializable]
	public class PropDataNode : Node
	{
		[Output(dynamicPortList = true)]
		public PropData output;

		public PropData propData;

		/// <summary>
		/// Copies propData into the output field before returning it, so the port value follows the
		/// field.
		/// </summary>
		public override object GetValue(NodePort port)
		{
			output = propData;
			return output;
		}
	}
}
