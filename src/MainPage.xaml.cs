/*
 * Moves items by drag and drop, between or within two list boxes (one of birds, one of dinosaurs),
 * using the Telerik RadDragAndDropManager. Both lists share the same four handlers. OnDragQuery
 * builds the drag cue and wraps the dragged item's data in a DragDropOperation, which is the state
 * carried through every later event. OnDropQuery accepts or refuses a target by comparing the
 * target collection's item type with the payload's type, and records whether the drop lands before
 * or after the hovered item. OnDropInfo moves a drop indicator and inserts the payload, while
 * OnDragInfo removes it from the source list when the drag completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls.DragDrop;

namespace SilverlightApplication18
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Because both lists share the same handlers, each handler works out the list it needs
        /// from the element in the event options, never from sender.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            // Each list gets its own ObservableCollection, so the later Insert, Add and Remove
            // calls through IList also update what the ListBox shows.
            birdsListBox.ItemsSource = GetBirds();
            dinoListBox.ItemsSource = GetDinos();

            // Query handlers decide whether a drag may start or a drop may land; info handlers
            // react to each status change.
            RadDragAndDropManager.AddDropQueryHandler(this.birdsListBox, this.OnDropQuery);
            RadDragAndDropManager.AddDragQueryHandler(this.birdsListBox, this.OnDragQuery);
            RadDragAndDropManager.AddDropInfoHandler(this.birdsListBox, this.OnDropInfo);
            RadDragAndDropManager.AddDragInfoHandler(this.birdsListBox, this.OnDragInfo);

            RadDragAndDropManager.AddDropQueryHandler(this.dinoListBox, this.OnDropQuery);
            RadDragAndDropManager.AddDragQueryHandler(this.dinoListBox, this.OnDragQuery);
            RadDragAndDropManager.AddDropInfoHandler(this.dinoListBox, this.OnDropInfo);
            RadDragAndDropManager.AddDragInfoHandler(this.dinoListBox, this.OnDragInfo);
        }

        /// <summary>
        /// The cue and payload are only built for a DragQuery on a ContentControl source; every
        /// other call still gets QueryResult true below, so dragging is never refused here.
        /// </summary>
        private void OnDragQuery(object sender, DragDropQueryEventArgs e)
        {
            ContentControl contentControl = e.Options.Source as ContentControl;
            
            if (e.Options.Status == DragStatus.DragQuery && contentControl != null)
            {
                FrameworkElement itemToDrag = e.Options.Source;
            
                // Create a custom drag visual.
                DragVisualCue visual = RadDragAndDropManager.GenerateVisualCue(itemToDrag);
            
                // Clear the default Horizontal Stretch.
                visual.HorizontalAlignment = HorizontalAlignment.Left;
            
                // Set the drag visual item's data context.
                visual.Content = itemToDrag.DataContext;
                // Reusing the container's template makes the cue render the data the same way as
                // the dragged row.
                visual.ContentTemplate = contentControl.ContentTemplate;
            
                // Apply the custom visual.
                e.Options.DragCue = visual;
            
                // The drag cue needs some kind of Payload as well, since we need to know the dropped Item.
                e.Options.Payload = new DragDropOperation { Payload = itemToDrag.DataContext };
            }

            e.QueryResult = true;
            e.Handled = true;
        }

        /// <summary>
        /// Runs on the drag source side; parentList is the ItemsControl that holds the dragged
        /// element.
        /// </summary>
        void OnDragInfo(object sender, DragDropEventArgs e)
        {
            var source = e.Options.Source;
            ItemsControl parentList = source.FindItemsControlParent();

            DragDropOperation operation = e.Options.Payload as DragDropOperation;

            // We need to remove the item from the list as soon as the drag completes successfully.
            if (e.Options.Status == DragStatus.DragComplete)
            {
                IList itemsSource = parentList.ItemsSource as IList;
                // Remove finds the payload by equality; Bird and Dinosaur do not override Equals,
                // so this matches the same instance.
                itemsSource.Remove(operation.Payload);
            }

            // Every status is written out, so the text always shows the last status reported.
            StatusText.Text = e.Options.Status.ToString();
        }

        /// <summary>
        /// One branch handles hovering over an item, the other hovering over the list's own area
        /// outside any item.
        /// </summary>
        void OnDropQuery(object sender, DragDropQueryEventArgs e)
        {
            var destination = e.Options.Destination;
            DragDropOperation operation = e.Options.Payload as DragDropOperation;

            // The operation is null when the drag did not start from a ContentControl; then
            // neither branch sets a result.
            if (e.Options.Status == DragStatus.DropDestinationQuery && destination is ListBoxItem && operation != null)
            {
                //Check if the data being dragged is supported by the destination listbox.
                ListBox senderListBox = destination.FindItemsControlParent() as ListBox;
                
                // Skip processing for the same item dragged and dropped over itself.
                if (e.Options.Source == e.Options.Destination)
                {
                    // Returns with QueryResult left as it was.
                    return;
                }

                // Check if both lists are from the same type.
                Type senderType = senderListBox.ItemsSource.GetType().GetProperty("Item").PropertyType;
                // senderType is the type of the collection's "Item" indexer, Bird for the bird
                // list, so a Dinosaur payload is refused. The comparison is exact, so a subclass
                // of the item type would also be refused.
                if (senderType != operation.Payload.GetType())
                {
                    e.QueryResult = false;
                    e.Handled = true;
                    return; 
                }

                // Gives the item's top-left corner relative to the root visual, so it can be
                // compared with CurrentDragPoint.
                GeneralTransform tr = destination.TransformToVisual(null);
                Point itemTopLeft = tr.Transform(default(Point));

                // Check if we are dropping before the midpoint in the item.
                Point dragPoint = e.Options.CurrentDragPoint;
                // Example: item top at Y=100 and height 30; a drag point at Y=110 gives 10 < 15,
                // so Before; at Y=120 it gives 20, so After.
                bool isBefore = (dragPoint.Y - itemTopLeft.Y) < (destination.ActualHeight / 2);

                // Set DropPosition.
                operation.DropPosition = isBefore ? DropPosition.Before : DropPosition.After;

                e.QueryResult = true;
                e.Handled = true;
            }

            // Same type test as above, then the list only accepts a drop at its end under the
            // conditions below.
            if (e.Options.Status == DragStatus.DropDestinationQuery && destination is ListBox && operation != null)
            {
                ListBox senderListBox = destination as ListBox;

                // Check if the drop position is not the last position on the list and if dropping at the end of the list is allowed.
                IEnumerable<object> query = senderListBox.ItemsSource.Cast<object>();
                Type senderType = senderListBox.ItemsSource.GetType().GetProperty("Item").PropertyType;

                // Check if both lists are of the same type.
                if (senderType != operation.Payload.GetType())
                {
                    e.QueryResult = false;
                    e.Handled = true;

                    return;
                }
                else if (senderListBox.ItemsSource != null && (!query.Any() || query.Last() != operation.Payload))
                {
                    // Accepted when the list is empty or its last item is not the payload.
                    e.QueryResult = true;
                    e.Handled = true;
                    return;
                }
                
                // Reached when the payload is already the last item, so dropping it below itself
                // is refused.
                e.QueryResult = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Gives visual feedback during the hover and performs the insert once the drop completes.
        /// </summary>
        void OnDropInfo(object sender, DragDropEventArgs e)
        {
            var destination = e.Options.Destination;

            if (e.Options.Status == DragStatus.DropPossible && destination is ListBoxItem)
            {
                // Use the DropPossible state to reposition the drop visual cue element.
                ListBox listBox = destination.FindItemsControlParent() as ListBox;
                // Switches the list template to its "DropPossible" visual state before the
                // indicator is moved.
                VisualStateManager.GoToState(listBox, "DropPossible", false);

                var childElement = VisualTreeHelper.GetChild(listBox, 0) as FrameworkElement;
                // The indicator is looked up by name through the template's root element, the
                // list's first visual child.
                FrameworkElement indicator = childElement.FindName("DropCueElement") as FrameworkElement;

                // Position the indicator element.
                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                // The item's parent is the items panel, so the offset is measured in the same
                // space the indicator is drawn in.
                UIElement itemsHost = VisualTreeHelper.GetParent(destination) as UIElement;
                Point destinationTranslate = destination.TransformToVisual(itemsHost).Transform(new Point());
                // Example: an item at Y=60 and height 20 puts the indicator at 60 for Before and
                // at 80 for After.
                double indicatorOffset = (operation.DropPosition == DropPosition.Before) ? destinationTranslate.Y : destinationTranslate.Y + destination.ActualHeight;

                indicator.RenderTransform = new TranslateTransform { Y = indicatorOffset };

                e.Handled = true;
            }
           
            // No item is hovered here, so the indicator goes to the bottom of the items panel, the
            // end of the list.
            if (e.Options.Status == DragStatus.DropPossible && destination is ListBox)
            {
                // Use the DropPossible state to reposition the drop visual cue element, because the 
                // SenderListBox does not translate to a proper item to snap the offset.
                ListBox senderListBox = destination as ListBox;
                VisualStateManager.GoToState(senderListBox, "DropPossible", false);

                var childElement = VisualTreeHelper.GetChild(senderListBox, 0) as FrameworkElement;
                FrameworkElement indicator = childElement.FindName("DropCueElement") as FrameworkElement;

                // Position the indicator element.
                var itemsPresenter = senderListBox.GetTemplateChild<FrameworkElement>("ItemsPresenterElement");
                Panel itemsPanel = VisualTreeHelper.GetChild(itemsPresenter, 0) as Panel;
                
                // The panel is the items presenter's first child; if it is not a Panel the
                // indicator is left where it is.
                if (itemsPanel != null)
                {
                    double indicatorOffset = itemsPanel.ActualHeight;
                indicator.RenderTransform = new TranslateTransform { Y = indicatorOffset };
                }
            }

            // On every end state the list returns to "DropImpossible", found directly or through
            // the hovered item's parent.
            if (e.Options.Status == DragStatus.DropImpossible || e.Options.Status == DragStatus.DropCancel || e.Options.Status == DragStatus.DropComplete)
            {
                // Cleanup.
                ListBox receiver = destination as ListBox;

                if (receiver == null)
                {
                    receiver = e.Options.Destination.FindItemsControlParent() as ListBox;
                }
                
                VisualStateManager.GoToState(receiver, "DropImpossible", false);
            }

            if (e.Options.Status == DragStatus.DropComplete && destination is ListBoxItem)
            {
                // Perform the drop.
                ListBox listBox = e.Options.Destination.FindItemsControlParent() as ListBox;
                IList itemsSource = listBox.ItemsSource as IList;

                // Position of the hovered item's data in the target collection.
                int currentIndex = itemsSource.IndexOf(e.Options.Destination.DataContext);

                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                // The index is taken after the source copy is removed on DragComplete. Reordering inside
                // one list therefore no longer counts the item at its old place.
                int insertIndex = (operation.DropPosition == DropPosition.Before) ? currentIndex : currentIndex + 1;

                // Example: hovered item at index 3 with After gives insert index 4.
                itemsSource.Insert(insertIndex, operation.Payload);

                //The magic Idle dispatcher call
                listBox.Dispatcher.BeginInvoke(() =>
                {
                    // Queued on the dispatcher, so the selection is applied after the current
                    // event, once the insert has been processed.
                    listBox.SelectedIndex = insertIndex;
                });
            }

            if (e.Options.Status == DragStatus.DropComplete && destination is ListBox)
            {
                ListBox listBox = destination as ListBox;

                IList itemsSource = listBox.ItemsSource as IList;

                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                // Dropping on the list area always appends.
                itemsSource.Add(operation.Payload);

                //The magic Idle dispatcher call
                listBox.Dispatcher.BeginInvoke(() =>
                {
                    // Count is read when the queued action runs, giving the index of the item just
                    // appended.
                    listBox.SelectedIndex = itemsSource.Count - 1;
                });
            }
        }

        /// <summary>
        /// Returns a new collection of 18 birds on each call.
        /// </summary>
        public static ObservableCollection<Bird> GetBirds()
        {
            ObservableCollection<Bird> items = new ObservableCollection<Bird>();

            items.Add(new Bird { Name = "Meadow Lark" });
            items.Add(new Bird { Name = "Crow" });
            items.Add(new Bird { Name = "Sparrow" });
            items.Add(new Bird { Name = "Canary" });
            items.Add(new Bird { Name = "Robin" });
            items.Add(new Bird { Name = "Oriole" });
            items.Add(new Bird { Name = "Pheasant" });
            items.Add(new Bird { Name = "Magpie" });
            items.Add(new Bird { Name = "Cardinal" });
            items.Add(new Bird { Name = "Parrot" });
            items.Add(new Bird { Name = "Finch" });
            items.Add(new Bird { Name = "Raven" });
            items.Add(new Bird { Name = "French Hen" });
            items.Add(new Bird { Name = "Duck" });
            items.Add(new Bird { Name = "Cornish Game Hen" });
            items.Add(new Bird { Name = "Chicken" });
            items.Add(new Bird { Name = "Ostrich" });
            items.Add(new Bird { Name = "Roadrunner" });

            return items;
        }

        /// <summary>
        /// Returns a new collection of 8 dinosaurs on each call.
        /// </summary>
        public static ObservableCollection<Dinosaur> GetDinos()
        {
            ObservableCollection<Dinosaur> items = new ObservableCollection<Dinosaur>();

            items.Add(new Dinosaur { Name = "T-Rex" });
            items.Add(new Dinosaur { Name = "Triceritops" });
            items.Add(new Dinosaur { Name = "Brontosarus" });
            items.Add(new Dinosaur { Name = "Velociraptor" });
            items.Add(new Dinosaur { Name = "Alligator" });
            items.Add(new Dinosaur { Name = "Brachiasaurus" });
            items.Add(new Dinosaur { Name = "Stegasauraus" });
            items.Add(new Dinosaur { Name = "Pteridactyl" });

            return items;
        }
    }

    /// <summary>
    /// Created in OnDragQuery; DropPosition is written by OnDropQuery and read by OnDropInfo, and
    /// Payload is the dragged item's data.
    /// </summary>
    public class DragDropOperation
    {
        public DropPosition DropPosition { get; set; }
        public object Payload { get; set; }
    }

    /// <summary>
    /// Only After and Before are assigned anywhere in this file.
    /// </summary>
    public enum DropPosition { After, Before, Inside };

    /// <summary>
    /// Keeping birds and dinosaurs as separate types is what makes the type check stop items from
    /// crossing between the lists.
    /// </summary>
    public class Bird
    {
        public string Name { get; set; }
    }

    public class Dinosaur
    {
        public string Name { get; set; }
    }
}
