/*
 * Shows a picture chosen by the data item's current value from the items of an enumeration in the
 * device configuration. An invisible button over part of the picture opens a navigation widget.
 * Initialize binds the data item, subscribes to its changes, applies layout and shows the
 * DefaultState picture. Each value change matches the enumeration items against DeviceValue and
 * loads the matching picture through SetImageSource, which moves the work onto the UI thread. A
 * click launches the first item's NavigationWidget, either as a method widget or as a popup.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using uDPI.Common;
using uDPI.Configuration;
using System.Windows.Threading;

namespace DeviceSDWL1Device.Controls
{
    /// <summary>
    /// Interaction logic for ImageState.xaml
    /// </summary>
    public partial class ImageState : DataControl
    {
        /// <summary>
        /// The canvas stacks the icon under the click button.
        /// </summary>
        private Image _Icon = new Image();
        private Canvas _Canvas = new Canvas();
        public Button _ImageButton = new Button();

        public ImageState()
        {
            InitializeComponent();
            _Icon.Stretch = Stretch.Uniform;
            // A 90 x 20 button at (88, 45) with opacity 0 is invisible but still takes clicks;
            // ZIndex 1 keeps it above the icon.
            _ImageButton.Width = 90;
            _ImageButton.Height = 20;
            _ImageButton.Opacity = 0;
            _ImageButton.Click += OnClick;
            Canvas.SetLeft(_ImageButton, 88);
            Canvas.SetTop(_ImageButton, 45);
            Panel.SetZIndex(_ImageButton, 1);
            _Canvas.Children.Add(_Icon);
            _Canvas.Children.Add(_ImageButton);
            Content = _Canvas;
        }

        /// <summary>
        /// Empty override: this control adds no state handling of its own.
        /// </summary>
        protected override void ApplyControlState()
        {
        }

        public override void Initialize()
        {
            // The base initialization runs first, before Definition and Device are read below.
            base.Initialize();
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
            if (Definition == null)
            {
                _Log.Error("ImageState:: Initialize : Failed to initialize. Definition is null");
                return;
            }
            SetDataItem(Definition.DataItem);
            if (DataItem == null)
            {
                _Log.Error(string.Format("ImageState:: Initialize : Failed to initialize for Definition. DataItem is null", Definition));
                return;
            }
            // The subscription is made before the definition type is checked, so value changes
            // still arrive even if the cast below fails.
            DataItem.PropertyChanged += new PropertyChangedEventHandler(OnDataItemPropertyChanged);
            ImageStateDefinition definition = Definition as ImageStateDefinition;
            if (definition == null || definition.Type == null)
            {
                _Log.Error("ImageState:: Initialize : Failed to typecast Control Definition as Image State Definition. Image State Definition is null");
                return;
            }
            // A size of -1 keeps the canvas's current height or width.
            _Canvas.Height = definition.Height != -1 ? definition.Height : _Canvas.Height;
            _Canvas.Width = definition.Width != -1 ? definition.Width : _Canvas.Width;
            SetMargin(definition);
            // Center is set first as the starting alignment, before the definition's value is
            // passed on.
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            SetHorizontalAlignment(definition.HorizontalAlignment);
            VerticalAlignment = System.Windows.VerticalAlignment.Center;
            SetVerticalAlignment(definition.VerticalAlignment);
            DataContext = this;

            // The default picture is looked up only when DefaultState, Device and the data item's
            // Enum name are all present; otherwise nothing is shown until the first value change.
            if (definition != null && !string.IsNullOrEmpty(definition.DefaultState) && Device != null && DataItem != null && DataItem.Definition != null && !string.IsNullOrEmpty(DataItem.Definition.Enum))
            {
                EnumerationDefinition enumeration = Device.FDADeviceConfiguration.GetEnumeration(DataItem.Definition.Enum);
                if (enumeration == null)
                {
                    _Log.Error(string.Format("ImageState:: Initialize : Unable to initialize default image state, EnumItemDefinition is null for the DataItem {0}", DataItem.Definition.Name));
                    return;
                }
                // The default item is matched by Name with an exact, case-sensitive comparison;
                // the first match is used.
                IConfigurationElement enumItem = enumeration.Children.Where(EI => EI.Name.Equals(definition.DefaultState)).FirstOrDefault();
                if (enumItem == null)
                {
                    _Log.Error(string.Format("ImageState:: Initialize : Failed to initialize default image state, Unable to get the defaultState from the Enumeration of DataItem {0}", DataItem.Definition.Name));
                    return;
                }
                EnumItemDefinition enumItemDefinition = enumItem as EnumItemDefinition;
                if (enumItemDefinition == null || string.IsNullOrEmpty(enumItemDefinition.ImageSource))
                {
                    _Log.Error(string.Format("ImageState:: Initialize : Failed to initialize default image state, Typecasting failed from IConfigurationElement to EnumItemDefinition for the dataItem {0}", DataItem.Definition.Name));
                    return;
                }
                SetImageSource(enumItemDefinition.ImageSource);
            }
        }
        
        public void SetImageSource(string fileName)
        {
            if (Device == null || Device.Package == null)
            {
                _Log.Error(string.Format("ImageState::GetImageSource:Failed to load Image Source {0}. Device is Null", fileName));
                return;
            }
            // On the UI thread the picture loads at once; from any other thread the call is queued
            // with BeginInvoke and returns before the picture appears.
            if (this.Dispatcher.CheckAccess())
            {
                using (Stream ImageStream = Device.Package.GetFileStream(fileName))
                {
                    if (ImageStream == null)
                    {
                        _Log.Error(string.Format("ImageState::GetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", fileName));
                        return;
                    }
                    // OnLoad decodes the picture now, because the stream closes at the end of the
                    // using block.
                    _Icon.Source = BitmapFrame.Create(ImageStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    ImageStream.Close();
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => SetImageSource(fileName)));
            }
        }

        /// <summary>
        /// Runs for every property change on the data item, whatever property name it reports.
        /// </summary>
        protected override void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // An item without an Enum name cannot be mapped to a picture.
                if (DataItem == null || DataItem.DeviceValue == null || DataItem.Definition == null || DataItem.Definition.Enum == null)
                {
                    _Log.Error("ImageState:: Initialize : Failed to initialize image state, DataItem or DataItem.Definition is null");
                    return;
                }
                EnumerationDefinition enumeration = Device.FDADeviceConfiguration.GetEnumeration(DataItem.Definition.Enum);
                if (enumeration == null)
                {
                    _Log.Error(string.Format("ImageState:: Initialize : Failed to initialize image state, EnumItemDefinition is null for the DataItem {0}", DataItem.Definition.Name));
                    return;
                }
                var enumItems = enumeration.Children.ToList();
                // Every matching item loads its picture in list order, so when several match, the
                // last one stays shown.
                enumItems.ForEach(delegate(IConfigurationElement EI)
                {
                    if (EI != null && EI is EnumItemDefinition)
                    {
                        EnumItemDefinition enumItemDefinition = EI as EnumItemDefinition;
                        if (enumItemDefinition == null || string.IsNullOrEmpty(enumItemDefinition.ImageSource))
                        {
                            _Log.Error(string.Format("ImageState:: Initialize : Failed to initialize image state, Typecasting failed from IConfigurationElement to EnumItemDefinition for the dataItem {0}", DataItem.Definition.Name));
                            // Leaving the delegate skips only this item, so the loop goes on to
                            // the next.
                            return;
                        }
                        // An item with a null Value matches nothing, and the loop goes on.
                        if (enumItemDefinition.Value != null && enumItemDefinition.Value.ToLower().Equals(DataItem.DeviceValue.ToString().ToLower()))
                        {
                            SetImageSource(enumItemDefinition.ImageSource);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error("ImageState::OnDataItemPropertyChanged:" + ex.Message);
            }
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            // The button is disabled while the click is handled, so a second click cannot launch
            // twice.
            _ImageButton.IsEnabled = false;
            if (Device == null || Controller == null || Controller.Device == null || Definition == null || DataItem == null || DataItem.Definition == null)
            {
                Logger.Error("ImageState::OnClick:Image Button Click event failed. Device, Controller or DataItem is null");
                return;
            }
            EnumerationDefinition enumeration = Device.FDADeviceConfiguration.GetEnumeration(DataItem.Definition.Enum);
            if (enumeration == null)
            {
                _Log.Error(string.Format("ImageState::OnClick:Unable to initialize default image state, EnumItemDefinition is null for the DataItem {0}", DataItem.Definition.Name));
                return;
            }
            // The first enumeration item that has a NavigationWidget decides the target, and the
            // loop stops there; items without one are skipped.
            foreach (IConfigurationElement EI in enumeration.Children)
            {
                if (EI != null && EI is EnumItemDefinition)
                {
                    EnumItemDefinition enumItemDefinition = EI as EnumItemDefinition;
                    if (enumItemDefinition == null || string.IsNullOrEmpty(enumItemDefinition.NavigationWidget))
                    {
                        _Log.Debug(string.Format("ImageState::OnClick:Failed to initialize default image state, Typecasting failed from IConfigurationElement to EnumItemDefinition for the dataItem {0}", DataItem.Definition.Name));
                        continue;
                    }
                    // Only a MethodWidgetDefinition is launched as a method; any other result,
                    // null included, opens a popup.
                    if (Device.UIConfiguration.GetWidgetDefinition(enumItemDefinition.NavigationWidget) is MethodWidgetDefinition)
                    {
                        LaunchMethod(enumItemDefinition.NavigationWidget);
                        break;
                    }
                    LaunchPopup(enumItemDefinition.NavigationWidget);
                    break;
                }
            }
            _ImageButton.IsEnabled = true;
        }

        private void LaunchPopup(string navigationWidget)
        {
            if (Controller == null || Device == null)
            {
                _Log.Debug(string.Format("ImageState::LaunchPopup:Unable to launch popup {0}, Controller or Device is null", navigationWidget));
                return;
            }
            // The current controller is deactivated before the new widget is launched.
            Controller.Deactivate();
            Device.LaunchPopup(navigationWidget);
        }

        private void LaunchMethod(string navigationWidget)
        {
            if (Controller == null || Device == null)
            {
                _Log.Debug(string.Format("ImageState::LaunchMethod:Unable to launch method widget {0}, Controller or Device is null", navigationWidget));
                return;
            }
            // As with popups, the current controller is deactivated first.
            Controller.Deactivate();
            Device.LaunchMethod(navigationWidget);
        }

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_ImageButton != null)
                {
                    // Unhooks the click handler and drops the picture before the base disposal
                    // runs.
                    _ImageButton.Click -= OnClick;
                }
                if (_Icon != null)
                {
                    _Icon.Source = null;
                }
            }
            base.Dispose(isDisposable);
        }
    }
}
