/*
 * Contract for a toggle stepped by Next and Previous or acted on by item index.
 */
using NORDEVEX.FSM;

namespace NORDEVEX.UI
{
    public interface IUISettingsToggleController
    {
        void Next();
        void Previous();
        void Action(int indexItem);
    }
}
