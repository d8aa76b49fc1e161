/*
 * Holds five independent, serializable flags for grid relations: adjacent, row, column, diagonal
 * and any.
 */
using System;

namespace NORDEVEX
{
	[Serializable]
	public struct GridMatchingMask
	{
		public bool adjacent;
		public bool row;
		public bool column;
		public bool diagonal;
		public bool any;
	}
}
