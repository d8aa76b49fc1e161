/*
 * Picks one of the group nodes wired to its enter port and passes through that group's prop data
 * list.
 */
using System;
using System.Collections.Generic;
using NORDEVEX.DungeonGenerator.GeneratorNode;
using UnityEngine;
using XNode;

namespace NORDEVEX.DungeonGenerator.ThemeNode
{
	public class RandomGroupPropDataNode : Node
	{
		[Input] public Empty enter;

		[Output(dynamicPortList = true)]
		public Empty output;

		public List<PropData> propData;

		/// <summary>
		/// Returns an empty list when no group is connected. With several groups, one is chosen
		/// uniformly by UnityEngine.Random rather than uRandom.
		/// </summary>
		public List<PropData> GetAllPropData()
		{
			var outputs = GetAllGroupPropData();
			propData = new List<PropData>();

			if (outputs.Count != 0)
			{
				if (outputs.Count == 1)
				{
					propData = outputs[0].GetAllPropData();
				}
				else
				{
					var rand = UnityEngine.Random.Range(0, outputs.Count);
					propData = outputs[rand].GetAllPropData();
				}
			}

			return propData;
		}

		/// <summary>
		/// Keeps only connections whose node is a GroupPropDataNode, in connection order.
		/// </summary>
		public List<GroupPropDataNode> GetAllGroupPropData()
		{
			var groupPropData = new List<GroupPropDataNode>();
			var outputs = GetPort(nameof(enter)).GetConnections();

			if (outputs.Count > 0)
			{
				foreach (var port in outputs)
				{
					var outputNode = port.node as GroupPropDataNode;

					if (outputNode != null)
					{
						groupPropData.Add(outputNode);
					}
				}
			}

			return groupPropData;
		}

		public override object GetValue(NodePort port)
		{
			return null;
		}
	}
}
