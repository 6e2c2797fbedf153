/*
 * Shows one Image whose picture follows the data item's value. The pictures come from the
 * ImageDefinition children of the control's ImageStateDefinition, not from an enumeration.
 * Initialize binds the data item, subscribes to its changes and sizes the icon. Each change
 * compares DeviceValue with every child's Value, loads the matching picture on the UI thread and
 * stores that child's NavigationEvent in Tag. Dispose removes the subscription.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.Log;


namespace DeviceSDWL1Device.Controls
{
    public class ImagesState : DataControl
    {
        public Image _Icon = new Image();
        public ImagesState()
        {
            _Icon.Stretch = Stretch.Uniform;
            Content = _Icon;
            // LowQuality picks faster, coarser resampling when the icon is drawn at another size.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
        }

        protected override void ApplyControlState()
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            if (Definition == null)
            {
                Logger.Error("ImagesState:: Initialize : Failed to initialize. Definition is null");
                return;
            }
            SetDataItem(Definition.DataItem);
            if (DataItem == null)
            {
                Logger.Error(string.Format("ImagesState:: Initialize : Failed to initialize for Definition. DataItem is null", Definition));
                return;
            }
            // Subscribed before the definition cast, so changes arrive even if the cast below
            // fails.
            DataItem.PropertyChanged += new PropertyChangedEventHandler(OnDataItemPropertyChanged);
            ImageStateDefinition definition = Definition as ImageStateDefinition;
            if (definition == null || definition.Type == null)
            {
                Logger.Error("ImagesState:: Initialize : Failed to typecast Control Definition as Image State Definition. Image State Definition is null");
                return;
            }
            // A size of -1 keeps the icon's current height or width.
            _Icon.Height = definition.Height != -1 ? definition.Height : _Icon.Height;
            _Icon.Width = definition.Width != -1 ? definition.Width : _Icon.Width;
            SetMargin(definition);
            SetVerticalAlignment(definition.VerticalAlignment);
            SetHorizontalAlignment(definition.HorizontalAlignment);
            DataContext = this;
        }

        /// <summary>
        /// Virtual so a subclass can change how a file is loaded; the change handler always calls
        /// it on the UI thread.
        /// </summary>
        protected virtual void SetImageSource(string fileName)
        {
            if (Device == null || Device.Package == null)
            {
                _Log.Error(string.Format("ImagesState::SetImageSource:Failed to load Image Source {0}. Device is Null", fileName));
                return;
            }
            using (Stream ImageStream = Device.Package.GetFileStream(fileName))
            {
                if (ImageStream != null)
                {
                    // OnLoad decodes the picture now, because the stream closes right after.
                    _Icon.Source = BitmapFrame.Create(ImageStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    ImageStream.Close();
                }
                else
                {
                    _Log.Error(string.Format("ImagesState::SetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", fileName));
                }
            }
        }

        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (DataItem != null)
                {
                    // A new delegate still removes the handler, because delegates are equal when
                    // their target and method match.
                    DataItem.PropertyChanged -= new PropertyChangedEventHandler(OnDataItemPropertyChanged);
                }
                Definition = null;
            }
            base.Dispose(disposable);
        }

        protected override void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Definition == null || DataItem == null || DataItem.DeviceValue == null)
            {
                Logger.Error("ImagesState:: DataItem_PropertyChanged : Failed to load Dataitem Definition.");
                return;
            }
            ImageStateDefinition definition = Definition as ImageStateDefinition;
            if (definition == null)
            {
                Logger.Error("ImagesState:: DataItem_PropertyChanged : Failed to typecast Control Definition as Image State Definition. Image State Definition is null");
                return;
            }
            // Every child must be an ImageDefinition, because the foreach casts each one.
            foreach (ImageDefinition imageDefinition in definition.Children)
            {
                if (Definition != null && !string.IsNullOrEmpty(imageDefinition.Value))
                {
                    // The comparison is exact and case-sensitive; if several children match, the
                    // last one's picture and Tag remain.
                    if (DataItem.DeviceValue.ToString() != imageDefinition.Value)
                    {
                        continue;
                    }
                    // From another thread, Invoke waits until the picture is set on the UI thread.
                    if (this.Dispatcher.CheckAccess())
                    {
                        if (!string.IsNullOrEmpty(imageDefinition.ImageSource))
                        {
                            SetImageSource(imageDefinition.ImageSource);
                            this.Tag = imageDefinition.NavigationEvent;
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (!string.IsNullOrEmpty(imageDefinition.ImageSource))
                            {
                                SetImageSource(imageDefinition.ImageSource);
                                this.Tag = imageDefinition.NavigationEvent;
                            }
                        }));
                    }
                }
            }
        }
    }
}
