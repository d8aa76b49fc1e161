/*
 * A component that only carries a serialized linkName string.
 */
using UnityEngine;


namespace NORDEVEX
{
	public class LiveLink : MonoBehaviour
	{		
		public string linkName;
	}
}
