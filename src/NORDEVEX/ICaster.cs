/*
 * Exposes a skill count, a skill lookup by int id and a provider lookup by System.Type.
 */
namespace NORDEVEX
{
    public interface ICaster
    {
        int   SkillCount { get;  }
        Skill GetSkill(int id);
    
        object GetExternalProvider(System.Type providerType);
    }
}
