/*
 * Searches the WPF visual tree around a node by type. It can look down for the first or for all
 * matching descendants, up for the nearest matching ancestor, or sideways among the node's
 * siblings. No search tests the starting node itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RendaDex.Media.PlayerComponent.Util
{
    public static class NYVisualTreeHelper
    {
        /// <summary>
        /// 查找元素对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="d"></param>
        /// <returns></returns>
        public static T FindVisualChild<T>(DependencyObject d) where T : DependencyObject
        {
            // The search is depth-first and tests each child before its own subtree, so the first
            // match in visual-tree order wins. A null start returns null.
            if (d != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(d, i);
                    if (child is T)
                    {
                        return child as T;
                    }
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 查找所有的element
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="d"></param>
        /// <param name="arr"></param>
        /// <param name="predicate"></param>
        public static void FindAllVisualChild<T>(DependencyObject d, List<T> arr, Predicate<DependencyObject> predicate) where T : DependencyObject
        {
            // arr must be non-null once a match is found. Results are appended, so a list passed
            // in keeps the items it already has.
            if (d != null)
            {
                var count = VisualTreeHelper.GetChildrenCount(d);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(d, i);
                    if (child != null)
                    {
                        // predicate is only called for children of type T. Matches are still
                        // descended into, so nested matches are all added, in pre-order.
                        if (child is T && predicate(child))
                        {
                            arr.Add(child as T);
                        }
                        FindAllVisualChild<T>(child, arr, predicate);
                    }
                }
            }
        }

        /// <summary>
        /// 查找parent
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="d"></param>
        /// <returns></returns>
        public static T FindParent<T>(DependencyObject d) where T : DependencyObject
        {
            // The walk starts at d's parent, so d itself is never returned even if it is a T.
            // Reaching the top of the tree yields null.
            DependencyObject parent = d;
            while (parent != null)
            {
                parent = VisualTreeHelper.GetParent(parent);
                if (parent is T)
                {
                    return parent as T;
                }
            }
            return null;
        }


        /// <summary>
        /// 查找叔叔
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="d"></param>
        /// <returns></returns>
        public static T FindUncle<T>(DependencyObject d) where T : DependencyObject
        {
            // Scans the other children of d's own parent, that is d's siblings, and returns the
            // first that is a T. No parent, or no such sibling, yields null.
            var parent = VisualTreeHelper.GetParent(d);
            if (parent != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    if (child != d)
                    {
                        if (child is T)
                        {
                            return child as T;
                        }
                    }
                }
            }
            return null;
        }
    }
}
