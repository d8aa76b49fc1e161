/*
 * Declares a readiness contract: IsReady, an OnReady event with EmitEventOnReady to raise it, a
 * move call and a settable elevator GameObject.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    public interface IStageController
    {
        bool IsReady { get; }
        void SetMove();
        event Action OnReady;
        void EmitEventOnReady();
        GameObject ElevatorController { get; set; }
    }
}
