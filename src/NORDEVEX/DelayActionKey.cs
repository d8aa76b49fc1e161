/*
 * Immutable value key pairing an entity with a frame number, with equality and hashing over both
 * fields so that two keys match only when entity and frame agree.
 */
using System;
using Unity.Entities;

namespace NORDEVEX
{
	public readonly struct DelayActionKey : IEquatable<DelayActionKey>
	{
		public readonly Entity entity;
		public readonly int frameHappen;

		public DelayActionKey(Entity entity, int frameHappen)
		{
			this.entity = entity;
			this.frameHappen = frameHappen;
		}

		// IEquatable
		public bool Equals(DelayActionKey other)
		{
			return entity.Equals(other.entity) && frameHappen == other.frameHappen;
		}

		public override bool Equals(object obj)
		{
			// Null or any other type yields false.
			if (obj is DelayActionKey other)
				return Equals(other);
			return false;
		}

		public override int GetHashCode()
		{
			// Combines the same two fields that Equals compares, so equal keys hash alike.
			return HashCode.Combine(entity, frameHappen);
		}

		// Operators
		public static bool operator ==(DelayActionKey left, DelayActionKey right) => left.Equals(right);
		public static bool operator !=(DelayActionKey left, DelayActionKey right) => !left.Equals(right);
	}
}
