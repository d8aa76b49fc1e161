using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// The stage controller: each floor starts with its elevator's arrival. SetMove makes the
    /// stage not ready and runs the elevator the map generator handed over; the elevator's
    /// OnReady comes back through EmitEventOnReady, which makes the stage ready. With no
    /// elevator on the floor the stage is ready at once.
    /// </summary>
    public class ElevatorManager : MonoBehaviour, IStageController
    {
        private GameObject _elevatorController;
        private bool _isReady;

        public event Action OnReady;

        public bool IsReady => _isReady;

        public GameObject ElevatorController
        {
            get => _elevatorController;
            set => _elevatorController = value;
        }

        public void SetMove()
        {
            _isReady = false;

            var elevator = _elevatorController ? _elevatorController.GetComponent<ElevatorController>() : null;
            if (elevator)
            {
                elevator.SetMove();
            }
            else
            {
                EmitEventOnReady();
            }
        }

        public void EmitEventOnReady()
        {
            _isReady = true;
            OnReady?.Invoke();
        }
    }
}
