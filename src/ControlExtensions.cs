using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SilverlightApplication18
{
    /// <summary>
    /// Provides extension methods applicable to controls.
    /// </summary>
    public static class ControlExtensions
    {
        /// <summary>
        /// Finds the parent item's ItemsControl based on the available visual and logical tree.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns>The parent ItemsControl if any.</returns>
        public static ItemsControl FindItemsControlParent(this FrameworkElement target)
        {
            // Tries three lookups in order, cheapest first: the logical parent, then the owner of
            // an item container, then a walk up the visual tree. The result is null when none of
            // the three finds an ItemsControl.
            ItemsControl item = target.Parent as ItemsControl;
            
            if (item != null)
            {
                return item;
            }

            // A ListBoxItem that was generated for ItemsSource has no ItemsControl as its Parent,
            // so the owning control is found here instead.
            item = ItemsControl.ItemsControlFromItemContainer(target);
            if (item != null)
            {
                return item;
            }

            return FindVisualParent<ItemsControl>(target);
        }

        /// <summary>
        /// Recursively searches for a visual parent of the specified type.
        /// </summary>
        /// <typeparam name="T">The type instance of the parent control.</typeparam>
        /// <param name="target">The target.</param>
        /// <returns>The specified element if found.</returns>
        public static T FindVisualParent<T>(FrameworkElement target)
            where T : FrameworkElement
        {
            if (target == null)
            {
                return null;
            }

            // A null result from GetParent, or a parent that is not a FrameworkElement, ends the
            // recursion with null on the next call.
            DependencyObject parentObject = VisualTreeHelper.GetParent(target);
            T wantedParent = parentObject as T;
            if (wantedParent != null)
            {
                return wantedParent;
            }

            return FindVisualParent<T>(parentObject as FrameworkElement);
        }

        /// <summary>
        /// Gets the template child with the specified name.
        /// </summary>
        /// <typeparam name="T">The child's FrameworkElement type.</typeparam>
        /// <param name="target">The target.</param>
        /// <param name="templatePartName">Name of the template part.</param>
        /// <returns>The templated child.</returns>
        public static T GetTemplateChild<T>(this Control target, string templatePartName)
            where T : FrameworkElement
        {
            if (target == null)
            {
                throw new ArgumentNullException("target", "Cannot get the templated child of a null object");
            }

            // A control whose template has not been applied yet has no visual children, so null is
            // returned rather than throwing.
            int count = VisualTreeHelper.GetChildrenCount(target);
            if (count == 0)
            {
                return null;
            }

            // Template part names are registered in the namescope of the template root, so
            // FindName has to be called on the first visual child and not on the control itself.
            return (VisualTreeHelper.GetChild(target, 0) as FrameworkElement).FindName(templatePartName) as T;
        }
    }
}
