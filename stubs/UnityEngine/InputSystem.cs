// Stand-in for Unity's Input System: action maps whose actions read composite key bindings from the
// keyboard state, kept to what the game's generated input class calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputActionMap : IDisposable
    {
        internal bool enabled;

        public InputActionMap(string name) { }

        public InputAction AddAction(string name) => new InputAction(this);

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        public void Dispose() => enabled = false;
    }

    public class InputAction
    {
        readonly InputActionMap map;
        readonly List<Dictionary<string, KeyCode>> composites = new List<Dictionary<string, KeyCode>>();

        internal InputAction(InputActionMap map) { this.map = map; }

        /// <summary>Only "2DVector" composites, with Up, Down, Left and Right parts.</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            var parts = new Dictionary<string, KeyCode>();
            composites.Add(parts);
            return new CompositeSyntax(parts);
        }

        /// <summary>A disabled action reads default; otherwise the composite pushed furthest wins.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 best = Vector2.zero;
            if (map.enabled)
                foreach (var parts in composites)
                {
                    var v = new Vector2(Part(parts, "Right") - Part(parts, "Left"), Part(parts, "Up") - Part(parts, "Down"));
                    if (v.sqrMagnitude > best.sqrMagnitude) best = v.normalized;
                }
            return best is TValue value ? value : default;
        }

        static float Part(Dictionary<string, KeyCode> parts, string part) => parts.TryGetValue(part, out var key) && Input.GetKey(key) ? 1f : 0f;

        public struct CompositeSyntax
        {
            readonly Dictionary<string, KeyCode> parts;
            internal CompositeSyntax(Dictionary<string, KeyCode> parts) { this.parts = parts; }

            /// <summary>Binds a part to a keyboard path such as "&lt;Keyboard&gt;/w" or "&lt;Keyboard&gt;/upArrow".</summary>
            public CompositeSyntax With(string name, string binding)
            {
                string key = binding.Substring(binding.LastIndexOf('/') + 1);
                parts[name] = (KeyCode)Enum.Parse(typeof(KeyCode), key, true);
                return this;
            }
        }
    }
}
