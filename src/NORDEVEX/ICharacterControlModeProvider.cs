using System;

namespace NORDEVEX
{
	public interface ICharacterControlModeProvider
	{
		event Action eventControlModeUpdated;

		bool IsTwinStickMode { get; }
		CharacterControlMode CharacterControlMode { get; }
	}
}
