// Stand-in host side for the UI and input (no engine, no screen): input update and reset hooks, the visible UI as text, clicking by label.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static partial void UpdateInput()
        {
            InControl.InputManager.UpdateSets();
        }

        static partial void ResetInput()
        {
            InControl.InputManager.ClearSets();
            EventSystem.current = null;
        }

        /// <summary>
        /// One line per visible element, in hierarchy order: each non-empty Text, and each Selectable as
        /// [label] with its value ("&gt;" marks the selection, "(disabled)" a non-interactable one). Inactive objects, disabled
        /// components and subtrees under a CanvasGroup with alpha 0 are left out. Each CanvasGroup
        /// and Selectable indents what is below it.
        /// </summary>
        static partial void DescribeUI(StringBuilder sb)
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            foreach (Transform root in UIRoots())
            {
                DescribeNode(sb, root, 0, selected, new Text[0]);
            }
        }

        /// <summary>Clicks the first visible, interactable Selectable (hierarchy order) whose object name
        /// or label text equals labelOrName (case ignored): it is selected, then sent a pointer
        /// click. False when there is none.</summary>
        public static bool Click(string labelOrName)
        {
            foreach (Transform root in UIRoots())
            {
                foreach (Selectable selectable in root.GetComponentsInChildren<Selectable>(false))
                {
                    if (!selectable.IsActive() || !selectable.IsInteractable() || !CanvasGroup.IsVisible(selectable.transform))
                    {
                        continue;
                    }
                    Text label = LabelOf(selectable);
                    if (!string.Equals(selectable.gameObject.name, labelOrName, StringComparison.OrdinalIgnoreCase) &&
                        !(label != null && string.Equals(label.text.Trim(), labelOrName, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    EventSystem system = EventSystem.current;
                    if (system != null && selectable.navigation.mode != Navigation.Mode.None)
                    {
                        system.SetSelectedGameObject(selectable.gameObject);
                    }
                    ExecuteEvents.Execute(selectable.gameObject, new PointerEventData(system), ExecuteEvents.pointerClickHandler);
                    return true;
                }
            }
            return false;
        }

        /// <summary>Roots of the active hierarchies that hold UI, in the order they are first found.</summary>
        private static List<Transform> UIRoots()
        {
            List<Transform> roots = new List<Transform>();
            foreach (Graphic graphic in Object.FindObjectsOfType<Graphic>())
            {
                AddRoot(roots, graphic.transform.root);
            }
            foreach (Selectable selectable in Object.FindObjectsOfType<Selectable>())
            {
                AddRoot(roots, selectable.transform.root);
            }
            return roots;
        }

        private static void AddRoot(List<Transform> roots, Transform root)
        {
            if (!roots.Contains(root))
            {
                roots.Add(root);
            }
        }

        /// <summary>The first non-empty, enabled Text on or under the Selectable.</summary>
        private static Text LabelOf(Selectable selectable)
        {
            foreach (Text text in selectable.GetComponentsInChildren<Text>(false))
            {
                if (text.IsActive() && text.text.Trim().Length > 0)
                {
                    return text;
                }
            }
            return null;
        }

        private static void DescribeNode(StringBuilder sb, Transform node, int depth, GameObject selected, ICollection<Text> skip)
        {
            GameObject go = node.gameObject;
            if (!go.activeInHierarchy || !CanvasGroup.IsVisible(node))
            {
                return;
            }
            CanvasGroup group = go.GetComponent<CanvasGroup>();
            if (group != null && group.enabled)
            {
                depth++;
            }

            Selectable selectable = go.GetComponent<Selectable>();
            Text text = go.GetComponent<Text>();
            Image image = go.GetComponent<Image>();
            if (selectable != null && selectable.IsActive())
            {
                AppendLine(sb, depth, go == selected, DescribeSelectable(selectable));
                // Its label is on its line; an input field's texts are its content and placeholder.
                Text label = LabelOf(selectable);
                skip = selectable is InputField ? (ICollection<Text>)selectable.GetComponentsInChildren<Text>(false) : new Text[] { label };
                depth++;
            }
            else if (text != null && text.IsActive() && text.text.Trim().Length > 0 && !skip.Contains(text))
            {
                foreach (string line in text.text.Trim().Split('\n'))
                {
                    AppendLine(sb, depth, false, line.TrimEnd('\r'));
                }
            }
            else if (image != null && image.FillSet)
            {
                // A bar: its name and how full the game has set it.
                AppendLine(sb, depth, false, "<" + go.name + " " + Mathf.RoundToInt(image.fillAmount * 100.0f) + "%>");
            }
            else if (image != null && image.sprite != null && image.sprite.name.Length > 0)
            {
                // A named sprite stands for art the player would see (a logo, say).
                AppendLine(sb, depth, false, "<" + image.sprite.name + ">");
            }
            for (int i = 0; i < node.childCount; i++)
            {
                DescribeNode(sb, node.GetChild(i), depth, selected, skip);
            }
        }

        private static string DescribeSelectable(Selectable selectable)
        {
            Text label = LabelOf(selectable);
            string name = label != null ? label.text.Trim().Replace('\n', ' ') : selectable.gameObject.name;
            string line;
            Toggle toggle = selectable as Toggle;
            Scrollbar scrollbar = selectable as Scrollbar;
            InputField field = selectable as InputField;
            if (toggle != null)
            {
                line = (toggle.isOn ? "[x] " : "[ ] ") + name;
            }
            else if (scrollbar != null)
            {
                line = "[" + name + ": " + scrollbar.value.ToString("0.00", CultureInfo.InvariantCulture) + "]";
            }
            else if (field != null)
            {
                line = "[" + selectable.gameObject.name + ": \"" + field.text + "\"]" + (field.isFocused ? " (typing)" : "");
            }
            else
            {
                line = "[" + name + "]";
            }
            return selectable.IsInteractable() ? line : line + " (disabled)";
        }

        private static void AppendLine(StringBuilder sb, int depth, bool isSelected, string content)
        {
            sb.Append(isSelected ? "> " : "  ");
            sb.Append(' ', depth * 2);
            sb.Append(content);
            sb.Append('\n');
        }
    }
}
