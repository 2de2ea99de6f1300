using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace AltaRo.Framework
{
    /// <summary>
    /// Provides helpers for extracting numbers from text and searching the visual tree.
    /// </summary>
    public static class Utility
    {
        public static float ExtractNumber(string str)
        {
            MatchCollection mtc = null;
            var num = float.NaN;
            // The first number in the string wins; null input throws, and no digits gives NaN.
            mtc = _numRegEx.Matches(str);
            if (mtc.Count > 0)
            {
                // Parsed with invariant culture, so a comma is never a decimal separator.
                num = Convert.ToSingle(mtc[0].ToString(), CultureInfo.InvariantCulture);
            }
            return num;
        }

        /// <summary>
        /// Finds a Child of a given item in the visual tree. 
        /// </summary>
        /// <param name="parent">A direct parent of the queried item.</param>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="childName">x:Name or Name of child. </param>
        /// <returns>The first parent item that matches the submitted type parameter. 
        /// If not matching item can be found, 
        /// a null parent is being returned.</returns>
        public static T FindChild<T>(DependencyObject parent, string childName)
           where T : DependencyObject
        {
            // Confirm parent and childName are valid. 
            if (parent == null) return null;

            T foundChild = null;

            // Depth-first: every child of a non-matching type is searched fully before its next
            // sibling.
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                var childType = child as T;
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    // A matching-type child that is not a FrameworkElement, or has another name,
                    // is searched below in turn.
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }

                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null) break;
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        #region Member Variables
        /// <summary>
        /// The pattern has no group separators; "1,234" gives 1, and "-.5" gives -0.5.
        /// </summary>
        private static Regex _numRegEx = new Regex(@"-?\d*(\.?\d+)");
        #endregion // Member Variables

    }
}
