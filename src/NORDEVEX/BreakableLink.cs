/*
 * An empty MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;

namespace NORDEVEX
{
	public class BreakableLink : MonoBehaviour
	{

	}
}
