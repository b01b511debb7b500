// Stand-in for the Unity Input System (action maps, assets, bindings, references): not Unity's code; the containers that a .inputactions asset loads into.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string interactions { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        /// <summary>Used as a mask: true if p_binding has this path and action (where set) and one of this mask's groups (where set).</summary>
        public bool Matches(InputBinding p_binding)
        {
            if (path != null && !string.Equals(path, p_binding.path, StringComparison.OrdinalIgnoreCase)) return false;
            if (action != null && !string.Equals(action, p_binding.action, StringComparison.OrdinalIgnoreCase)) return false;
            if (groups != null)
            {
                string[] l_bindingGroups = (p_binding.groups ?? "").Split(';');
                if (!groups.Split(';').Any(p_group => l_bindingGroups.Contains(p_group, StringComparer.OrdinalIgnoreCase))) return false;
            }
            return true;
        }

        public override string ToString() => (action != null ? action + ":" : "") + path;
    }

    public struct InputControlScheme
    {
        public InputControlScheme(string p_name, string p_bindingGroup)
        {
            name = p_name;
            bindingGroup = p_bindingGroup;
        }

        public string name { get; }
        public string bindingGroup { get; }
    }

    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        InputBinding? bindingMask { get; set; }
        ReadOnlyArray<InputDevice>? devices { get; set; }
        ReadOnlyArray<InputControlScheme> controlSchemes { get; }
        bool Contains(InputAction p_action);
        void Enable();
        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        IEnumerable<InputBinding> bindings { get; }
        InputAction FindAction(string p_actionNameOrId, bool p_throwIfNotFound = false);
        int FindBinding(InputBinding p_mask, out InputAction p_action);
    }

    public sealed class InputActionMap
    {
        internal readonly List<InputAction> m_actions = new List<InputAction>();

        public InputActionMap(string p_name = null)
        {
            name = p_name;
        }

        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(m_actions.ToArray());
        /// <summary>True while any of the map's actions is enabled.</summary>
        public bool enabled => m_actions.Any(p_action => p_action.enabled);

        public InputAction this[string p_actionNameOrId] => FindAction(p_actionNameOrId, true);

        public InputAction FindAction(string p_actionNameOrId, bool p_throwIfNotFound = false)
        {
            // Only names are compared. Unity also finds an action by its id, which this lookup
            // does not match.
            InputAction l_action = m_actions.Find(p_action => string.Equals(p_action.name, p_actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (l_action == null && p_throwIfNotFound) throw new ArgumentException("No action '" + p_actionNameOrId + "' in map '" + name + "'");
            return l_action;
        }

        public void Enable()
        {
            foreach (InputAction l_action in m_actions) l_action.Enable();
        }

        public void Disable()
        {
            foreach (InputAction l_action in m_actions) l_action.Disable();
        }

        public override string ToString() => name;
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        internal readonly List<InputActionMap> m_actionMaps = new List<InputActionMap>();
        internal readonly List<InputControlScheme> m_controlSchemes = new List<InputControlScheme>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(m_actionMaps.ToArray());
        public ReadOnlyArray<InputControlScheme> controlSchemes => new ReadOnlyArray<InputControlScheme>(m_controlSchemes.ToArray());
        /// <summary>When set, only bindings that match it are used.</summary>
        public InputBinding? bindingMask { get; set; }
        /// <summary>When set, bindings only use these devices.</summary>
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public IEnumerable<InputBinding> bindings => this.SelectMany(p_action => p_action.m_bindings);

        /// <summary>
        /// Loads an asset from the JSON of a .inputactions file: "maps" (name, "actions" with name, type,
        /// expectedControlType and interactions; "bindings" with name, path, interactions, groups, action,
        /// isComposite, isPartOfComposite) and "controlSchemes" (name, bindingGroup).
        /// </summary>
        public static InputActionAsset FromJson(string p_json)
        {
            JObject l_root = JObject.Parse(p_json);
            InputActionAsset l_asset = new InputActionAsset();
            l_asset.name = (string)l_root["name"];
            foreach (JToken l_jsonMap in l_root["maps"] ?? new JArray())
            {
                InputActionMap l_map = new InputActionMap((string)l_jsonMap["name"]) { asset = l_asset };
                foreach (JToken l_jsonAction in l_jsonMap["actions"] ?? new JArray())
                {
                    InputActionType l_type = Enum.Parse<InputActionType>((string)l_jsonAction["type"] ?? "Value");
                    // Processors given in the JSON, on actions or on bindings, are not read, so
                    // values reach actions unprocessed, while Unity applies them.
                    InputAction l_action = new InputAction((string)l_jsonAction["name"], l_type, null, (string)l_jsonAction["interactions"]);
                    l_action.expectedControlType = (string)l_jsonAction["expectedControlType"];
                    l_action.actionMap = l_map;
                    l_map.m_actions.Add(l_action);
                }
                foreach (JToken l_jsonBinding in l_jsonMap["bindings"] ?? new JArray())
                {
                    InputBinding l_binding = new InputBinding
                    {
                        name = (string)l_jsonBinding["name"] ?? "",
                        path = (string)l_jsonBinding["path"],
                        interactions = (string)l_jsonBinding["interactions"] ?? "",
                        groups = (string)l_jsonBinding["groups"] ?? "",
                        action = (string)l_jsonBinding["action"],
                        isComposite = (bool?)l_jsonBinding["isComposite"] ?? false,
                        isPartOfComposite = (bool?)l_jsonBinding["isPartOfComposite"] ?? false,
                    };
                    // Unity also runs interactions set on a binding. Here they throw, and only
                    // interactions on the action count.
                    if (l_binding.interactions != "") throw new NotSupportedException("The stand-in takes interactions on actions only: " + l_binding);
                    l_map.FindAction(l_binding.action, true).m_bindings.Add(l_binding);
                }
                l_asset.m_actionMaps.Add(l_map);
            }
            foreach (JToken l_jsonScheme in l_root["controlSchemes"] ?? new JArray())
            {
                l_asset.m_controlSchemes.Add(new InputControlScheme((string)l_jsonScheme["name"], (string)l_jsonScheme["bindingGroup"]));
            }
            return l_asset;
        }

        public InputActionMap FindActionMap(string p_nameOrId, bool p_throwIfNotFound = false)
        {
            // Only names are compared. Unity also finds a map by its id, which this lookup does
            // not match.
            InputActionMap l_map = m_actionMaps.Find(p_map => string.Equals(p_map.name, p_nameOrId, StringComparison.OrdinalIgnoreCase));
            if (l_map == null && p_throwIfNotFound) throw new ArgumentException("No action map '" + p_nameOrId + "' in asset '" + name + "'");
            return l_map;
        }

        /// <summary>Finds "Map/Action", or an action by its name in any map.</summary>
        public InputAction FindAction(string p_actionNameOrId, bool p_throwIfNotFound = false)
        {
            // As in Unity, a slash splits the map name from the action name. Unlike Unity, ids are
            // not matched on either side.
            int l_slash = p_actionNameOrId.IndexOf('/');
            InputAction l_action = l_slash >= 0
                ? FindActionMap(p_actionNameOrId.Substring(0, l_slash))?.FindAction(p_actionNameOrId.Substring(l_slash + 1))
                : m_actionMaps.Select(p_map => p_map.FindAction(p_actionNameOrId)).FirstOrDefault(p_found => p_found != null);
            if (l_action == null && p_throwIfNotFound) throw new ArgumentException("No action '" + p_actionNameOrId + "' in asset '" + name + "'");
            return l_action;
        }

        /// <summary>The first action with a binding that p_mask matches, and that binding's index in the action's bindings; -1 if none.</summary>
        public int FindBinding(InputBinding p_mask, out InputAction p_action)
        {
            foreach (InputAction l_action in this)
            {
                int l_index = l_action.m_bindings.FindIndex(p_binding => p_mask.Matches(p_binding));
                if (l_index >= 0)
                {
                    p_action = l_action;
                    return l_index;
                }
            }
            p_action = null;
            return -1;
        }

        public bool Contains(InputAction p_action) => p_action?.actionMap?.asset == this;

        public IEnumerator<InputAction> GetEnumerator() => m_actionMaps.SelectMany(p_map => p_map.m_actions).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Enable()
        {
            foreach (InputActionMap l_map in m_actionMaps) l_map.Enable();
        }

        public void Disable()
        {
            foreach (InputActionMap l_map in m_actionMaps) l_map.Disable();
        }
    }

    /// <summary>An asset that points at one action (the game's inspector fields for button prompts).</summary>
    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public void Set(InputAction p_action)
        {
            action = p_action;
            name = p_action == null ? null : p_action.actionMap?.name + "/" + p_action.name;
        }

        public static InputActionReference Create(InputAction p_action)
        {
            InputActionReference l_reference = new InputActionReference();
            l_reference.Set(p_action);
            return l_reference;
        }
    }
}
