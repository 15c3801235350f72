using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Internal;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using Point = System.Windows.Point;
using HorizontalAlignment = System.Windows.HorizontalAlignment;

namespace Esri.ArcGISRuntime.UI.Controls
{
    // This is based on the WPF ItemsControl
    // https://github.com/dotnet/wpf/blob/master/src/Microsoft.DotNet.Wpf/src/PresentationFramework/System/Windows/Controls/ItemsControl.cs
    // and https://github.com/dotnet/wpf/blob/master/src/Microsoft.DotNet.Wpf/src/PresentationFramework/System/Windows/Controls/ItemContainerGenerator.cs


    #region MapOverlay Panel

    /// <summary>
    /// An internal panel for showing a custom geometry layer
    /// </summary>
    internal class MapOverlayPanel : Panel
    {
        // the view point
        private Viewpoint _viewpoint = null;

        // the spatial reference
        private SpatialReference _spatialReference;

        // the map view width
        private double _width;

        // the map view height
        private double _height;

        // is the view wrap around
        private bool _isWrapAround;

        // project the location from map to screen, and base on the location to show or hide the items
        internal TransformDelegate TransformMethod { get; set; }
        internal delegate Point TransformDelegate(Geometry.MapPoint p, out LocationVisibility visibility);

        internal Func<double> GetScaleMethod { get; set; }
        internal Func<Viewpoint> GetViewpointMethod { get; set; }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Captured before the base call; arrange is forced only on the first change from zero
            // size, so items skipped while the panel had no size get placed once it has one.
            var previousSize = sizeInfo.PreviousSize;
            base.OnRenderSizeChanged(sizeInfo);
            if (previousSize.Width == 0 && previousSize.Height == 0)
            {
                InvalidateArrange();
            }
        }

        // Update Overlays
        public void UpdateOverlays(OverlayItemsControl oldMapItems, OverlayItemsControl mapItems)
        {
            if (oldMapItems != null)
            {
                // Detaching the old control stops its collection changes from adding or removing
                // children here.
                oldMapItems.MapLayer = null;
            }

            // Containers are always rebuilt from the current items; none are reused.
            Children.Clear();
            if (mapItems != null)
            {
                // Add the current items to the collection
                foreach (var item in mapItems.Items)
                {
                    // create item container
                    var container = new OverlayItem(item, mapItems.ItemTemplate);

                    // add to panel
                    Children.Add(container);
                }

                // Set the MapLayer
                mapItems.MapLayer = this;
            }
        }
        
        // update the view state of the panel
        public void UpdateViewport(SpatialReference spatialReference, double width, double height, bool isWrapAround)
        {
            // Clearing the cached viewpoint makes the next arrange fetch it again for the new
            // state.
            _viewpoint = null;
            _width = width;
            _height = height;
            _isWrapAround = isWrapAround;
            _spatialReference = spatialReference;

            // Invalidate for the new state
            InvalidateArrange();
        }

        // Override arrange to set the positions, sizes, and visibility of the map items
        protected override Size ArrangeOverride(Size finalSize)
        {
            // If in design-time mode, the map rendering is disabled and overlays
            // should be stacked horizontally, filling the available space
            if (DesignTime.IsDesignMode)
            {
                double currentX = 0.0;
                double currentY = 0.0;
                double maxHeight = 0.0;
                double maxWidth = 0.0;

                var frameworkElements = Children.OfType<FrameworkElement>();
                foreach (var element in frameworkElements)
                {
                    // A wrap happens only when the row already holds something, so an element
                    // wider than finalSize gets its own row instead of leaving an empty one.
                    if (currentX > 0.0 && (element.DesiredSize.Width + currentX) > finalSize.Width)
                    {
                        currentY += maxHeight;
                        maxHeight = 0.0;
                        currentX = 0.0;
                    }

                    // Align items to 0 (left/top)
                    element.Arrange(new Rect(
                        currentX,
                        currentY,
                        element.DesiredSize.Width,
                        element.DesiredSize.Height));

                    // Next image will be horizontally-adjacent
                    currentX += element.DesiredSize.Width;

                    maxWidth = Math.Max(maxWidth, currentX);
                    maxHeight = Math.Max(element.DesiredSize.Height, maxHeight);
                }

                // Height is the finished rows plus the tallest item of the last row: rows of
                // height 30 and 20 return 50.
                return new Size(maxWidth, maxHeight + currentY);
            }

            // If there is no available size or there is no transforming method for overlays, return.
            if (_width == 0 || _height == 0 || TransformMethod == null || _spatialReference == null)
            {
                // Nothing is arranged until UpdateViewport has supplied a size and spatial
                // reference and a transform method is set.
                return new Size(0, 0);
            }
            
            foreach (var child in Children.OfType<OverlayItem>())
            {
                ArrangeMapOverlayItem(child);
            }

            // complete
            return new Size(_width, _height);
        }

        // arrange the map item to the panel
        private void ArrangeMapOverlayItem(OverlayItem child)
        {
            // Get the location
            var frameworkElement = VisualTreeHelper.GetChild(child, 0) as FrameworkElement;

            // Items whose visual child is not a FrameworkElement are left unarranged.
            if (frameworkElement == null)
            {
                return;
            }

            // get the anchor point
            // the pin item will use the projected point as optimization
            MapPoint location = child.ProjectedAnchorPoint;

            // if pin item is not defined with projected point, we will get it from attached property
            if (location == null || _spatialReference != location.SpatialReference)
            {
                location = frameworkElement.GetValue(GeoView.ViewOverlayAnchorProperty) as MapPoint;

                // Early out if we don't have a location
                if (location?.SpatialReference == null)
                {
                    // An item with no anchor, or one without a spatial reference, is placed at map
                    // origin (0,0) in the current spatial reference instead of being skipped.
                    location = new MapPoint(0, 0, 0, _spatialReference);
                }
                else if (!location.SpatialReference.IsEqual(_spatialReference))
                {
                    location = (MapPoint)GeometryEngine.Project(location, _spatialReference);
                }
                
                // Cached until InvalidateAnchor clears it or the spatial reference changes.
                child.ProjectedAnchorPoint = location;
            }

            // Transform the points
            var point = TransformMethod(location, out LocationVisibility visibility);

            // Overlays implementing IViewOverlay get the arrange parameters before the visibility
            // check, so they are called even when the point is about to be hidden.
            if (frameworkElement is IViewOverlay frameworkViewOverlay)
            {
                if (_viewpoint is null)
                {
                    // Fetched at most once per viewport; UpdateViewport resets it to null so the
                    // next arrange fetches the new one.
                    _viewpoint = GetViewpointMethod?.Invoke();
                }

                if (_viewpoint is not null)
                {
                    // Scale is NaN when no scale method has been supplied.
                    var arrangeParameters = new ViewOverlayArrangeParameters(
                            _viewpoint, new Size(_width, _height), point, GetScaleMethod?.Invoke() ?? Double.NaN, visibility);

                    frameworkViewOverlay.ArrangeOverlay(arrangeParameters);
                }
            }

            // Hide the pin from view if either system isn't ready for transformation.
            if (Double.IsNaN(point.X) || Double.IsNaN(point.Y) || visibility == LocationVisibility.Invisible)
            {
                // The early return skips Arrange, so a hidden item keeps its last arranged
                // rectangle.
                child.Visibility = Visibility.Collapsed;
                return;
            }

            // Show the pin if transform was successful
            child.Visibility = Visibility.Visible;

            // Align left or anchor according to the horizontal alignment
            double x = point.X;

            // Left alignment puts the element's right edge on the anchor: width 40 at anchor x 100
            // gives x 60; Center or Stretch gives 80; Right leaves 100, so the left edge sits on
            // the anchor.
            if (frameworkElement.HorizontalAlignment == HorizontalAlignment.Left)
            {
                x -= child.DesiredSize.Width;
            }
            else if (frameworkElement.HorizontalAlignment == HorizontalAlignment.Center
                          || frameworkElement.HorizontalAlignment == HorizontalAlignment.Stretch)
            {
                x -= (child.DesiredSize.Width / 2.0);
            }

            // Align top or bottom according to the vertical alignment
            double y = point.Y;

            // Top puts the bottom edge on the anchor and Bottom puts the top edge there; Center
            // and Stretch centre it, as horizontally.
            if (frameworkElement.VerticalAlignment == VerticalAlignment.Top)
            {
                y -= child.DesiredSize.Height;
            }
            else if (frameworkElement.VerticalAlignment == VerticalAlignment.Center
                          || frameworkElement.VerticalAlignment == VerticalAlignment.Stretch)
            {
                y -= (child.DesiredSize.Height / 2.0);
            }

            // Set according to transform
            child.Arrange(new Rect(x, y, child.DesiredSize.Width, child.DesiredSize.Height));
        }

        // Override measure to set desired size to infinity
        protected override Size MeasureOverride(Size availableSize)
        {
            // Keep child set to Infinity to display all of its contents.
            foreach (var element in Children.OfType<System.Windows.UIElement>())
            {
                // Infinite space makes DesiredSize the natural size, which arrange uses directly
                // and never stretches.
                element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }

            // Just in case the renderings are far outside of the visible window, clip to the panel's layout size.
            Clip = new RectangleGeometry
            {
                Rect = new Rect(0d,0d,availableSize.Width, availableSize.Height)
            };

            return base.MeasureOverride(availableSize);
        }
    }

    #endregion MapOverlay Panel

    #region MapOverlay item

    /// <summary>
    /// A container class that can describe the graphic geometry, associated attributes, and symbol
    /// </summary>
    internal class OverlayItem : ContentPresenter
    {
        public OverlayItem(object content, DataTemplate contentTemplate, DataTemplateSelector? selector = null)
        {
            ContentTemplate = contentTemplate;
            Content = content;
            ContentTemplateSelector = selector;
        }

        // the projected anchor point
        internal MapPoint? ProjectedAnchorPoint { get; set; }

        // invalid the anchor
        internal void InvalidateAnchor()
        {
            // Clearing the cache forces the anchor to be read and projected again on the next
            // arrange.
            ProjectedAnchorPoint = null;

            if (Parent != null)
            {
                // Arrange is invalidated only when hosted in the overlay panel and a
                // FrameworkElement child exists, since arrange skips items without one.
                if (Parent is MapOverlayPanel panel && VisualTreeHelper.GetChild(this, 0) is FrameworkElement)
                {
                    panel.InvalidateArrange();
                }
            }
        }
    }

    #endregion MapOverlay item

    #region Overlay items collection

    /// <summary>
    /// An observable collection
    /// </summary>
    public sealed class OverlayItemsCollection : System.Collections.ObjectModel.ObservableCollection<object>,
        IList, ICollection, IEnumerable, ICollection<object>, IEnumerable<object>
    {
        /// <summary>An empty constructor which is needed to allow it to be instantiated in XAML</summary>
        internal OverlayItemsCollection() : base()
        {
        }

        #region Is read only implementation

        // original implementation is using FreezableCollection<object> which inherits from Freezable.
        // we dont need the entire implementation so just add this here, writable only internally
        public bool IsReadOnly { get; internal set; }

        // ItemsControl will call this method as private
        bool IList.IsReadOnly => IsReadOnly;

        // ItemsControl will call this method as private
        bool System.Collections.Generic.ICollection<object>.IsReadOnly => IsReadOnly;

        /// <summary>
        /// Lets the internal methods write while IsReadOnly is set; every other write path checks
        /// it.
        /// </summary>
        private bool IsInternalCall { get; set; }

        #endregion Is read only implementation


        // overload for AddRange without the start index, since it is not needed in this instance
        internal void AddRange(IEnumerable source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Captured before adding, so the single Add event reports where the batch starts:
            // Count 3 plus two items raises one event for those two at index 3.
            int startIndex = Count;
            var addedItems = new List<object>();
            foreach (var item in source)
            {
                if (item == null)
                {
                    throw new ArgumentNullException("Item", "Null items not allowed in OverlayItemsCollection");
                }

                // Adding to Items directly skips InsertItem, so no per-item events and no write
                // check; one event is raised after the loop.
                Items.Add(item);
                addedItems.Add(item);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedItems, startIndex));
        }

        // Add
        internal void AddInternal(object item)
        {
            IsInternalCall = true;
            Add(item);
            IsInternalCall = false;
        }

        // Verify state before adding
        protected override void InsertItem(int index, object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            CheckCanWriteAndRaiseExceptionIfNecessary();

            base.InsertItem(index, item);
        }

        // Insert
        internal void InsertInternal(int index, object item)
        {
            IsInternalCall = true;
            // Calls the base directly, so neither the null check nor the write check in InsertItem
            // runs.
            base.InsertItem(index, item);
            IsInternalCall = false;
        }

        // Verify state before moving
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            CheckCanWriteAndRaiseExceptionIfNecessary();

            base.MoveItem(oldIndex, newIndex);
        }

        // Move
        internal void MoveInternal(int oldIndex, int newIndex)
        {
            IsInternalCall = true;
            base.MoveItem(oldIndex, newIndex);
            IsInternalCall = false;
        }

        // Verify state before removing
        protected override void RemoveItem(int index)
        {
            CheckCanWriteAndRaiseExceptionIfNecessary();

            base.RemoveItem(index);
        }

        // Remove at index
        internal void RemoveAtInternal(int index)
        {
            IsInternalCall = true;
            base.RemoveItem(index);
            IsInternalCall = false;
        }

        // Remove
        internal void RemoveInternal(object item)
        {
            // The item must be present; a missing item gives index -1, which RemoveItem rejects.
            var index = IndexOf(item);
            IsInternalCall = true;
            base.RemoveItem(index);
            IsInternalCall = false;
        }

        // Verify state before setting
        protected override void SetItem(int index, object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            CheckCanWriteAndRaiseExceptionIfNecessary();

            base.SetItem(index, item);
        }

        // Verify state before clear
        protected override void ClearItems()
        {
            CheckCanWriteAndRaiseExceptionIfNecessary();

            base.ClearItems();
        }

        // Clear
        internal void ClearInternal()
        {
            IsInternalCall = true;
            base.ClearItems();
            IsInternalCall = false;
        }

        // validate state
        private void CheckCanWriteAndRaiseExceptionIfNecessary()
        {
            // Writes fail only in read-only mode and outside an internal call.
            if (IsReadOnly && !IsInternalCall)
            {
                throw new InvalidOperationException("Collection is in non writeable mode");
            }
        }
  

    #endregion
    }

    #region MapOverlay items control 

    /// <summary>
    /// An items control that provides the mechanis, to feed items into the map panel
    /// </summary>
    [ContentProperty("Items")]
    public sealed class OverlayItemsControl : DependencyObject
    {
        // the custom items
        private readonly OverlayItemsCollection _collection;

        //Set to true in OnItemSourcePropertyChanged after internal handler hooked.
        //Set to false after internal handler is unhooked.
        private WeakEventListener<OverlayItemsControl, System.Collections.Specialized.INotifyCollectionChanged,
            object, NotifyCollectionChangedEventArgs> _itemsSourceWeakEventListener;

        public OverlayItemsControl()
        {
            _collection = new OverlayItemsCollection();
            // Every change to Items is mirrored into the panel's children through this handler.
            _collection.CollectionChanged += Collection_CollectionChanged;
        }

        // MapLayer
        internal MapOverlayPanel MapLayer { get; set; }

        // Items
        [System.ComponentModel.Bindable(true)]
        public OverlayItemsCollection Items => _collection;

        // ItemsSource
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        // ItemsSource
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
                name: nameof(ItemsSource),
                propertyType: typeof(IEnumerable),
                ownerType: typeof(OverlayItemsControl),
                typeMetadata: new PropertyMetadata((object?)null, OnItemsSourcePropertyChanged));

        // when the item source changes
        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (OverlayItemsControl)d;

            // Get the new collection
            var newItemSourceAsEnumerable = e.NewValue as IEnumerable;

            // Old binding was recorded
            if (e.OldValue is IEnumerable)
            {
                // Clearing raises Reset, which also clears the panel's children, before the old
                // source is unhooked.
                ctrl._collection.ClearInternal();

                // Remove handler for oldValue.CollectionChanged
                if (ctrl._itemsSourceWeakEventListener != null)
                {
                    ctrl._itemsSourceWeakEventListener.Detach();
                    ctrl._itemsSourceWeakEventListener = null;
                }
            }

            // Update the item collection if new value exists
            if (newItemSourceAsEnumerable != null)
            {
                // Runs after any old source's items were cleared, so it only fails when items were
                // added directly through Items.
                if (ctrl.Items.Count > 0)
                {
                    throw new InvalidOperationException("Items must be empty before using Items Source");
                }

                // AddRange throws on the first null item in the source.
                ctrl._collection.AddRange(newItemSourceAsEnumerable);

                // Suspend the collection and Add handler for CollectionChanged.
                // For recording the new value.
                if (newItemSourceAsEnumerable is INotifyCollectionChanged newValueAsNotifyCollectionChanged)
                {
                    // The handler goes through the listener so Detach can unhook it when the
                    // source changes again.
                    ctrl._itemsSourceWeakEventListener =
                        new WeakEventListener<OverlayItemsControl, INotifyCollectionChanged, object,
                            NotifyCollectionChangedEventArgs>(ctrl, newValueAsNotifyCollectionChanged)
                        {
                            OnEventAction = (instance, sender, eventArgs) => instance.ItemSourceAsINotifyCollectionChanged_CollectionChanged(sender, eventArgs),
                            OnDetachAction = (instance, sourceAsCollection, weakSelf) => sourceAsCollection.CollectionChanged -= weakSelf.OnEvent
                        };

                    newValueAsNotifyCollectionChanged.CollectionChanged +=
                        ctrl._itemsSourceWeakEventListener.OnEvent;
                }
            }

            // Items is read-only whenever a source is set, so only the internal calls that mirror
            // the source can change it.
            ctrl._collection.IsReadOnly = newItemSourceAsEnumerable != null;
        }

        // handle event when the collection of ItemsSource changes
        private void ItemSourceAsINotifyCollectionChanged_CollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            IEnumerable newitems = e.NewItems;
            var olditems = e.OldItems;
            // On Reset the whole sender is re-added after clearing, so Items matches the source
            // again.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset the newItems and oldItems
                newitems = sender as IEnumerable;
                Items.ClearInternal();
            }
            if (olditems != null)
            {
                foreach (var item in olditems)
                {
                    // Null old items are skipped.
                    if (item != null)
                    {
                        Items.RemoveInternal(item);
                    }
                }
            }
            if (newitems != null)
            {
                // New items are always appended at the end whatever their starting index, so after
                // a Replace or Move the order of Items can differ from the source.
                Items.AddRange(newitems);
            }
        }

        // handle event when the collection changes
        private void Collection_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // early out if no layer is defined
            if (MapLayer == null)
            {
                // Changes before a panel is assigned are ignored; UpdateOverlays builds the
                // containers from Items when it is assigned.
                return;
            }

            var newitems = e.NewItems;
            var olditems = e.OldItems;
            // For Reset the sender is the collection itself, so its current contents are re-added
            // after clearing.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset the newItems and oldItems
                newitems = sender as IList;
                MapLayer.Children.Clear();
            }
            if (newitems != null)
            {
                // Containers are appended at the end of Children, not at the item's index.
                foreach (var newitem in newitems)
                {
                    // create item container
                    var container = new OverlayItem(newitem, ItemTemplate);

                    // add to panel
                    MapLayer.Children.Add(container);
                }
            }
            if (olditems != null)
            {
                foreach (var item in olditems)
                {
                    //find the item
                    var olditem = MapLayer.Children.OfType<OverlayItem>().FirstOrDefault(a => a.Content == item);
                    // Content is matched by reference and only the first match is removed, so for
                    // a Move the older container goes and the new one stays at the end.
                    if (olditem != null)
                    {
                        // remove from panel
                        MapLayer.Children.Remove(olditem);
                    }
                }
            }
           
        }

        // ItemTemplate
        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        // ItemTemplate
        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register(
                name: nameof(ItemTemplate),
                propertyType: typeof(DataTemplate),
                ownerType: typeof(OverlayItemsControl),
                typeMetadata: new PropertyMetadata((object?)null, OnItemTemplatePropertyChanged));

        // update the child presenters when the datatemplate changes.
        // note that this is not supported for the ItemTemplateSelector
        // https://github.com/dotnet/wpf/blob/master/src/Microsoft.DotNet.Wpf/src/PresentationFramework/System/Windows/Controls/ItemsControl.cs
        private static void OnItemTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (OverlayItemsControl)d;
            var newTemplate = (DataTemplate?)(e.NewValue);
            if (ctrl.MapLayer != null)
            {
                // get all children
                var children = ctrl.MapLayer.Children.OfType<OverlayItem>();
                // Only existing containers are updated; new containers take ItemTemplate when they
                // are created.
                foreach (var child in children)
                {
                    // set the new template
                    child.ContentTemplate = newTemplate;
                }
            }
        }
    }
    #endregion MapOverlay items control
}
