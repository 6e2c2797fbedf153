/*
 * Shows one static picture described by an ImageDefinition. Initialize reads the definition held
 * in Definition, loads its file from the device package, and applies size, margin and alignment.
 * Device, Logger and Definition must be set before Initialize, and each failure is written to
 * Logger instead of being thrown. Parsing stops at the first bad value and leaves the current
 * setting in place.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using uDPI.Common;
using uDPI.Device;
using uDPI.Core;
using uDPI.Log;
using uDPI.UI;

namespace DeviceSDWL1Device.Controls
{
    public class ImageControl : Image, IControl
    {
        #region Image DependencyProperty
        /// <summary>
        /// Holds the ImageDefinition last applied by Initialize; it has no default and is cleared
        /// on Dispose.
        /// </summary>
        public static readonly DependencyProperty CurrentStateDefinitionProperty = DependencyProperty.Register("CurrentStateDefinition", typeof(ImageDefinition), typeof(ImageControl), new UIPropertyMetadata());
        #endregion

        #region Dependency Properties
        public ImageDefinition CurrentStateDefinition
        {
            get { return (ImageDefinition)GetValue(CurrentStateDefinitionProperty); }
            set { SetValue(CurrentStateDefinitionProperty, value); }
        }
        #endregion

        #region IControl Implementation
        public ILogger Logger { get; set; }
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller { get; set; }
        public IClientDevice Device { get; set; }
        public bool _Enabled;
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        _Enabled = value;
                    }));
                    return;
                }
                _Enabled = value;
            }
        }

        public bool _Visible;
        public bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                _Visible = value;
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() => Visibility = value ? Visibility.Visible : Visibility.Collapsed));
                    return;
                }
                Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion

        public ImageControl()
        {
            // LowQuality picks faster, coarser resampling whenever the picture is drawn at another
            // size.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
        }

        /// <summary>
        /// The event uses explicit accessors over a protected field, so subclasses can raise it
        /// through OnPropertyChanged.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }
        protected void OnPropertyChanged(string info)
        {
            // With no subscribers, nothing is raised.
            if (_PropertyChanged == null) return;

            _PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        public void Initialize()
        {
            // With no definition, or one that is not an ImageDefinition, nothing is applied and
            // the control keeps its defaults.
            if (Definition == null)
            {
                Logger.Error("ImageControl:: Initialize : Failed to initialize. Definition is null");
                return;
            }
            ImageDefinition definition = Definition as ImageDefinition;
            if (definition == null)
            {
                Logger.Error("ImageControl:: Initialize : Failed to typecast Control Definition as Image Definition. Image Definition is null");
                return;
            }
            SetImageSource(definition.ImageSource);
            CurrentStateDefinition = definition;
            SetMargin(definition);
            // A definition size of -1 means keep the current value; for example, Height -1 leaves
            // Height at whatever it already was.
            Height = definition.Height != -1 ? definition.Height : Height;
            Width = definition.Width != -1 ? definition.Width : Width;
            SetVerticalAlignment(definition.VerticalAlignment);
            SetHorizontalAlignment(definition.HorizontalAlignment);
            // The control is its own binding source.
            DataContext = this;
        }

        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            // Expects "left,top,right,bottom", for example "5,10,5,0", which gives
            // Thickness(5,10,5,0).
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("ImageControl::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }
            // RemoveEmptyEntries drops empty parts, so "5,,5,0" gives three parts and is rejected
            // below.
            string[] margins = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            // Parts beyond the fourth are ignored.
            if (margins.Count() < 4)
            {
                Logger.Debug("ImageControl::SetMargin: Failed to set Margin. Margin definition is invalid");
                return;
            }
            double leftMargin;
            // The definition is read with the invariant culture, so a decimal separator is a dot
            // whatever the user's locale.
            if (!double.TryParse(margins[0], NumberStyles.Float, CultureInfo.InvariantCulture, out leftMargin))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margins[0]));
                return;
            }
            double topMargin;
            // NumberStyles.Float allows surrounding spaces, so "5, 10, 5, 0" also parses.
            if (!double.TryParse(margins[1], NumberStyles.Float, CultureInfo.InvariantCulture, out topMargin))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margins[1]));
                return;
            }
            double rightMargin;
            if (!double.TryParse(margins[2], NumberStyles.Float, CultureInfo.InvariantCulture, out rightMargin))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margins[2]));
                return;
            }
            double bottomMargin = 0;
            if (!double.TryParse(margins[3], NumberStyles.Float, CultureInfo.InvariantCulture, out bottomMargin))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margins[3]));
                return;
            }
            // Margin changes only when all four parts parse; one bad part leaves it as it was.
            this.Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
        }

        private void SetHorizontalAlignment(string hAlignment)
        {
            if (!string.IsNullOrEmpty(hAlignment))
            {
                // Matching ignores case, so "Left" and "LEFT" both give Left; an empty or unknown
                // value leaves the alignment as it was.
                switch (hAlignment.ToLower())
                {
                    case "left":
                        this.HorizontalAlignment = HorizontalAlignment.Left;
                        return;
                    case "right":
                        this.HorizontalAlignment = HorizontalAlignment.Right;
                        return;
                    case "center":
                        this.HorizontalAlignment = HorizontalAlignment.Center;
                        return;
                    case "stretch":
                        this.HorizontalAlignment = HorizontalAlignment.Stretch;
                        return;
                }
            }
        }

        private void SetVerticalAlignment(string vAlignment)
        {
            if (!string.IsNullOrEmpty(vAlignment))
            {
                // Same rule as the horizontal case: case does not matter, and an unknown value
                // changes nothing.
                switch (vAlignment.ToLower())
                {
                    case "top":
                        this.VerticalAlignment = VerticalAlignment.Top;
                        return;
                    case "bottom":
                        this.VerticalAlignment = VerticalAlignment.Bottom;
                        return;
                    case "center":
                        this.VerticalAlignment = VerticalAlignment.Center;
                        return;
                    case "stretch":
                        this.VerticalAlignment = VerticalAlignment.Stretch;
                        return;
                }
            }
        }

        private void SetImageSource(string imageSource)
        {
            // Without a device package there is nowhere to read the file from, so Source stays
            // unchanged.
            if (Device == null || Device.Package == null)
            {
                Logger.Error(string.Format("ImageControl::SetImageSource:Failed to set Image Source {0}. Device is Null", imageSource));
                return;
            }
            using (Stream ImageStream = Device.Package.GetFileStream(imageSource))
            {
                // When the package returns no stream, an error is logged and Source keeps its
                // previous picture.
                if (ImageStream != null)
                {
                    // OnLoad decodes the picture now, as the stream is closed right after it.
                    Source = BitmapFrame.Create(ImageStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    ImageStream.Close();
                }
                else
                {
                    Logger.Error(string.Format("ImageControl::SetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", imageSource));
                }
            }
        }
        #region Dispose
        public void Dispose()
        {
            Dispose(true);
        }

        public virtual void Dispose(bool disposable)
        {
            // Clears the picture and the references to the definition, device and controller.
            if (disposable)
            {
                Source = null;
                Definition = null;
                CurrentStateDefinition = null;
                Device = null;
                Controller = null;
            }
        }
        #endregion
    }
}
