/*
 * Finds a preset by Id in a list and searches WPF element trees. The parent searches climb through
 * GetParent, which takes the visual parent and falls back to the logical one. The child search
 * walks only the visual tree, depth first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace WAFramework
{
    public static class Util
    {
        /// <summary>The item of the list with the preset's Id, or null.</summary>
        public static Preset SelectPresetInList(IEnumerable<Preset> presets, Preset preset)
        {
            // A null preset returns null at once. Matching is by Id, so the list's own instance is
            // returned even when another object with the same Id is passed.
            if (preset == null)
                return null;
            foreach (Preset item in presets)
                if (item.Id == preset.Id)
                    return item;
            return null;
        }

        /// <summary>The nearest visual parent whose type is baseType or derives from it.</summary>
        public static DependencyObject TryFindParentByBase(DependencyObject child, Type baseType)
        {
            // The walk starts at the parent, so child itself is never returned, even when it
            // matches.
            for (DependencyObject parent = GetParent(child); parent != null; parent = GetParent(parent))
                if (baseType.IsInstanceOfType(parent))
                    return parent;
            return null;
        }

        /// <summary>The nearest visual parent of exactly this type.</summary>
        public static DependencyObject TryFindParentByType(DependencyObject child, Type type)
        {
            // Exact type only: a subclass of type is skipped, unlike in TryFindParentByBase.
            for (DependencyObject parent = GetParent(child); parent != null; parent = GetParent(parent))
                if (parent.GetType() == type)
                    return parent;
            return null;
        }

        /// <summary>The first element below parent (depth first) with this Name.</summary>
        public static DependencyObject TryFindFirstChildByName(DependencyObject parent, string name)
        {
            // parent itself is not tested. GetChildrenCount throws when parent is not a Visual or
            // Visual3D.
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is FrameworkElement && (child as FrameworkElement).Name == name)
                    return child;
                // A child's whole subtree is searched before its next sibling, so a deep match
                // under an earlier child wins over a shallow one under a later child.
                DependencyObject found = TryFindFirstChildByName(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            if (child == null)
                return null;
            // A visual whose visual parent is null falls back to its logical parent. Non-visual
            // elements have only the logical tree.
            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
            return LogicalTreeHelper.GetParent(child);
        }
    }
}
