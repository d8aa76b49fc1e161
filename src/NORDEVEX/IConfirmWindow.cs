/*
 * Hands over the confirm and cancel callbacks through GetEvent.
 */
using System;

namespace NORDEVEX
{
    public interface IConfirmWindow
    {
        void GetEvent(Action OnConfirm, Action OnCancel);
    }
}
