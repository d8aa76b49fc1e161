// Stand-in for Rewired's ReInput, Player, Controller and ControllerType (Rewired package): actions read from the host's input state.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2, Custom = 20 }

    public abstract class Controller
    {
        public string name;
        public abstract ControllerType type { get; }
    }
    public sealed class Keyboard : Controller { public override ControllerType type => ControllerType.Keyboard; }
    public sealed class Mouse : Controller { public override ControllerType type => ControllerType.Mouse; }
    public sealed class Joystick : Controller { public override ControllerType type => ControllerType.Joystick; }

    // No joysticks; the keyboard (which the host's input stands for) is always the last active controller.
    public static class ReInput
    {
        public static bool isReady => true;
        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly ControllerHelper controllers = new ControllerHelper();

        public sealed class PlayerHelper
        {
            readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();
            public Player GetPlayer(int playerId)
            {
                if (!byId.TryGetValue(playerId, out var p)) byId[playerId] = p = new Player(playerId, "Player" + playerId);
                return p;
            }
        }

        public sealed class ControllerHelper
        {
            public readonly Keyboard Keyboard = new Keyboard { name = "Keyboard" };
            public readonly Mouse Mouse = new Mouse { name = "Mouse" };
            public Controller GetLastActiveController() => Keyboard;
        }
    }

    // Every player reads the one host input. An action is down/held as Host.ActionDown/ActionHeld(name) say.
    // An axis action reads +1 while "<name>" or "<name>+" is held, -1 while "<name>-" is held. GetAny(Negative)Button
    // look at the actions this stand-in has been asked about so far.
    public sealed class Player
    {
        static readonly HashSet<string> knownActions = new HashSet<string>();

        public readonly int id;
        public readonly string name;
        public readonly ControllerHelper controllers = new ControllerHelper();

        internal Player(int id, string name) { this.id = id; this.name = name; }

        static string Known(string actionName) { if (actionName != null) knownActions.Add(actionName); return actionName; }
        static bool Positive(string a) => Host.ActionHeld(a) || Host.ActionHeld(a + "+");

        public bool GetButton(string actionName) => Positive(Known(actionName));
        public bool GetButtonDown(string actionName) { Known(actionName); return Host.ActionDown(actionName) || Host.ActionDown(actionName + "+"); }
        public bool GetNegativeButton(string actionName) => Host.ActionHeld(Known(actionName) + "-");
        public float GetAxis(string actionName) => GetAxisRaw(actionName);
        public float GetAxisRaw(string actionName) => (GetButton(actionName) ? 1f : 0f) - (GetNegativeButton(actionName) ? 1f : 0f);

        public bool GetAnyButton() { foreach (var a in knownActions) if (Positive(a)) return true; return false; }
        public bool GetAnyNegativeButton() { foreach (var a in knownActions) if (Host.ActionHeld(a + "-")) return true; return false; }

        public sealed class ControllerHelper
        {
            public Controller GetLastActiveController() => ReInput.controllers.GetLastActiveController();
        }
    }
}
