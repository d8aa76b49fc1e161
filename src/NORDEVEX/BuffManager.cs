/*
 * Tracks additive stat modifiers, each stored under a buff type plus an integer key so several
 * sources can hold the same type at once. AddBuff and RemoveBuff edit the dictionary and, only
 * when an entry actually changes, re-sum every type into an array indexed by the enum's integer
 * value. The indexer and GetAllCurrentBuff read that cached array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORDEVEX
{
	public class BuffManager
	{
		public enum BuffID
		{
			Damage,
			DamageTaken,
			Speed,
			ProjectSpeed,
			Cooldown,
			/// <summary>
			/// DefenseDown is an alias with DamageTaken's value, so both names read and write the
			/// same slot.
			/// </summary>
			DefenseDown = DamageTaken,
		}
		
		public struct BuffKey : IEquatable<BuffKey>
		{
			public BuffID buffID;
			public int key;

			public BuffKey(BuffID buffID, int key)
			{
				this.buffID = buffID;
				this.key = key;
			}

			public static bool operator == (BuffKey lhs, BuffKey rhs)
			{
				return lhs.buffID == rhs.buffID && lhs.key == rhs.key;
			}

			public static bool operator != (BuffKey lhs, BuffKey rhs)
			{
				return !(lhs == rhs);
			}

			public bool Equals(BuffKey other)
			{
				return buffID == other.buffID && key == other.key;
			}

			public override bool Equals(object obj)
			{
				return obj is BuffKey key && Equals(key);
			}

			public override int GetHashCode()
			{
				return HashCode.Combine((int)buffID, key);
			}
		}

		readonly float[] _buffArray;
		readonly BuffID[] _buffIDArray;
		public BuffID[] BuffIDArray => _buffIDArray;
		readonly Dictionary<BuffKey, float> _buffDict = new Dictionary<BuffKey, float>();
		
		public BuffManager()
		{
			_buffIDArray = Enum.GetValues(typeof(BuffID)) as BuffID[];
			// The array is sized by the largest enum value plus one, so values 0 to 4 give 5
			// slots.
			int max = (Enum.GetValues(typeof(BuffID)) as int[]).Max() + 1;
			_buffArray = new float[max];
			Array.Clear(_buffArray, 0, _buffArray.Length);
		}

		float Gather(BuffID buffID)
		{
			float value = 0f;
			foreach (var (k, v) in _buffDict)
			{
				if (k.buffID == buffID)
				{
					value += v;
				}
			}

			return value;
		}

		public void AddBuff(BuffID buffID, int key, float value)
		{
			var buffKey = new BuffKey(buffID, key);
			// Setting an existing key replaces its value rather than adding to it. A value within
			// float.Epsilon of the stored one changes nothing and skips the re-sum.
			if (!_buffDict.ContainsKey(buffKey) || 
			     _buffDict.ContainsKey(buffKey) && Math.Abs(_buffDict[buffKey] - value) > float.Epsilon)
			{
				_buffDict[buffKey] = value;
				EmitBuffUpdated();
			}
		}
		
		public void RemoveBuff(BuffID buffID, int key)
		{
			var buffKey = new BuffKey(buffID, key);
			if (_buffDict.ContainsKey(buffKey))
			{
				_buffDict.Remove(buffKey);
				EmitBuffUpdated();
			}
		}
		
		void EmitBuffUpdated()
		{
			Array.Clear(_buffArray, 0, _buffArray.Length);
			// Example: keys 1 and 2 under Damage holding 0.2 and 0.3 put 0.5 in the Damage slot.
			foreach (var buffID in _buffIDArray)
			{
				_buffArray[(int)buffID] = Gather(buffID);
			
				if (_buffArray[(int)buffID] > 0f)
					UnityEngine.Debug.Log( $"{"BUFF"} {buffID} {_buffArray[(int)buffID]}");
			}
		}

		public float this[BuffID buffID] => _buffArray[(int) buffID];

		public Dictionary<BuffID, float> GetAllCurrentBuff()
		{
			var buffDictionary = new Dictionary<BuffID, float>();
			foreach (var buffID in _buffIDArray)
			{
				// Only positive totals are returned, so a type whose buffs net to zero or below is
				// left out.
				if(_buffArray[(int) buffID] > 0)
					buffDictionary.Add(buffID, _buffArray[(int) buffID]);
			}
			return buffDictionary;
		}
	}
}
