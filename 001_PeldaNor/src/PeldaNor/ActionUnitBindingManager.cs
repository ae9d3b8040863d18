/*
 * Turns a text configuration into ActionUnitBinding components, one per data line. Each binding
 * links a named action unit of a VisageTracker to one blendshape on a SkinnedMeshRenderer, which
 * is chosen by object name. Each SetupBinding call first destroys the bindings from the previous
 * call. It then parses the semicolon-separated lines and adds a fresh component to one shared
 * container object. Parsing stops at the first invalid line and logs an error; bindings already
 * built from earlier lines in the same call stay in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace PeldaNor
{
    public class ActionUnitBindingManager : MonoBehaviour
    {
        /// <summary>
        /// Bindings created by the latest SetupBinding call; the list is created lazily and emptied
        /// at the start of every call.
        /// </summary>
        private List<ActionUnitBinding> _ActiveUnitBindings;
        /// <summary>
        /// Scene object that hosts every binding component; created on first use and then reused,
        /// so repeated setups do not add more containers.
        /// </summary>
        private GameObject _BindingsContainer;

        /// <summary>
        /// Expected line format: action unit name; objectName:index; min limit; max limit;
        /// inverted; weight; filter window; filter amount. The first four fields are required. The
        /// others fall back to not inverted, 1, 6 and 0.3 when empty or missing.
        /// </summary>
        public void SetupBinding(VisageTracker tracker, TextAsset configuration, SkinnedMeshRenderer[] childs)
        {
            // Splitting on both '\n' and '\r' turns each Windows line ending into an extra empty
            // entry, which the empty-line check below skips.
            string[] lines = configuration.text.Split(new char[] { '\n', '\r' });
            // Set only after a line yields a binding, so error messages print the last line that
            // succeeded, or this text if none has yet.
            string lineRead = "no lines read";

            if (_ActiveUnitBindings == null)
                _ActiveUnitBindings = new List<ActionUnitBinding>();

            // Destroy removes the old components at the end of the frame; the list is cleared
            // right after so it only tracks the new ones.
            foreach (ActionUnitBinding b in _ActiveUnitBindings)
                Destroy(b);

            _ActiveUnitBindings.Clear();

            if (_BindingsContainer == null)
            {
                _BindingsContainer = new GameObject();
                _BindingsContainer.name = "Bindings Container";
            }

            foreach (string line in lines)
            {
                // The comment checks run on the untrimmed line, so a '#' or '//' after leading
                // spaces is not recognised and the line is parsed as data.
                if (!line.StartsWith("#") && !line.StartsWith("//") && !string.IsNullOrEmpty(line))
                {
                    // Empty entries are kept, so an empty optional field like "a;b;-1;1;;0.5"
                    // leaves the inverted slot empty. Fields past the eighth are ignored.
                    string[] fields = line.Split(new string[] { ";" }, System.StringSplitOptions.None);
                    // A fixed eight-slot array lets short lines be read by index; missing slots
                    // stay null and count as empty for the optional fields.
                    string[] temp = new string[8];
                    for (int i = 0; i < Mathf.Min(fields.Length, 8); i++)
                        temp[i] = fields[i].Trim();

                    string actionUnitName = temp[0];

                    // The blendshape identifier is written as "objectName:index", for example
                    // "Face:12". A line with only one field leaves temp[1] null, which is
                    // reported as an invalid identifier.
                    string blendshapeFullName = temp[1];
                    string[] blendshapeNameAndIndex = (blendshapeFullName ?? string.Empty).Split(new char[] { ':' });
                    if (blendshapeNameAndIndex.Length < 2)
                    {
                        Debug.LogError("Invalid blendshape_indentifier value in configuration '" + configuration.name + "'.\nLast line read is:\n" + lineRead, tracker);
                        return;
                    }
                    string blendshapeObjectName = blendshapeNameAndIndex[0];
                    int blendshapeIndex = 0;
                    // Only the part between the first and second colon is parsed as the index:
                    // 'Face:12' gives object 'Face' and index 12, while 'Face:x' is rejected.
                    if (!int.TryParse(blendshapeNameAndIndex[1], out blendshapeIndex))
                    {
                        Debug.LogError("Invalid blendshape_indentifier value in configuration '" + configuration.name + "'.\nLast line read is:\n" + lineRead, tracker);
                        return;
                    }

                    float minLimit = -1;
                    // Numbers are parsed with the invariant culture, so '-0.5' works under any
                    // system locale but '-0,5' fails.
                    if (!float.TryParse(temp[2], NumberStyles.Float, CultureInfo.InvariantCulture, out minLimit))
                    {
                        Debug.LogError("Invalid min_limit value in binding configuration '" + configuration.name + "'.\nLast line read is:\n" + lineRead, tracker);
                        return;
                    }

                    float maxLimit = 1;
                    if (!float.TryParse(temp[3], NumberStyles.Float, CultureInfo.InvariantCulture, out maxLimit))
                    {
                        Debug.LogError("Invalid max_limit value in binding configuration '" + configuration.name + "'.\nLast line read is:\n" + lineRead, tracker);
                        return;
                    }

                    bool inverted = false;
                    if (!string.IsNullOrEmpty(temp[4]))
                    {
                        // Only the exact text '1' inverts; '0', 'true' or any other value leaves
                        // the binding not inverted.
                        inverted = (temp[4] == "1") ? true : false;
                    }

                    float weight = 1;
                    if (!string.IsNullOrEmpty(temp[5]) && !float.TryParse(temp[5], NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
                    {
                        Debug.LogError("Invalid weight value in binding configuration '" + configuration.name + "'.\nLast line read is:\n" + lineRead, tracker);
                        return;
                    }

                    int filterWindowSize = 6;
                    // The window must be an integer from 0 to 16 inclusive. For example, 20 or -1
                    // stop parsing with an error, and an empty field keeps 6.
                    if (!string.IsNullOrEmpty(temp[6]) && (!int.TryParse(temp[6], out filterWindowSize) || filterWindowSize < 0 || filterWindowSize > 16))
                    {
                        Debug.LogError("Invalid filter_window value in binding configuration '" + configuration.name + "'.\nLast line read is:\n" + lineRead, tracker);
                        return;
                    }

                    float filterAmount = 0.3f;
                    if (!string.IsNullOrEmpty(temp[7]) && !float.TryParse(temp[7], NumberStyles.Float, CultureInfo.InvariantCulture, out filterAmount))
                    {
                        Debug.LogError("Invalid filter_amount value in binding configuration '" + configuration.name + "'.\nLast line read is:\n" + lineRead, tracker);
                        return;
                    }

                    // Every binding is its own component on the shared container, and each gets
                    // exactly one target with weight 1.
                    ActionUnitBinding binding = _BindingsContainer.AddComponent<ActionUnitBinding>();
                    binding.Name = actionUnitName + " -> " + blendshapeFullName;
                    binding.Tracker = tracker;
                    binding.ActionUnitName = actionUnitName;
                    binding.Limits = new Vector2(minLimit, maxLimit);
                    binding.Inverted = inverted;
                    binding.Weight = weight;
                    binding.FilterWindowSize = filterWindowSize;
                    binding.FilterConstant = filterAmount;

                    binding.Targets = new ActionUnitBindingTarget[1];
                    binding.Targets[0] = new ActionUnitBindingTarget();

                    // The renderer is picked from childs by exact GameObject name, compared with
                    // the part before the colon. The blendshape index is not checked against the
                    // mesh here.
                    SkinnedMeshRenderer renderer = childs.Find(x => x.gameObject.name.Equals(blendshapeObjectName));
                    binding.Targets[0].Renderer = renderer;
                    binding.Targets[0].BlendshapeIndex = blendshapeIndex;
                    binding.Targets[0].Weight = 1.0f;

                    _ActiveUnitBindings.Add(binding);
                    lineRead = line;
                }
            }
        }
    }
}
