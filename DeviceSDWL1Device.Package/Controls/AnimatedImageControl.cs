/*
 * Plays a multi-frame GIF inside an Image by animating the integer FrameIndex property from 0 to
 * the last frame, looping forever. Each change of FrameIndex swaps Source to that decoded frame.
 * The GIF comes from one of two places: a package file named by GifSource and read through
 * Device.Package, or a stream passed to InitializeImage. Both paths stop any running animation,
 * decode the frames, show frame 0 and start a new animation. Device must be set before GifSource
 * changes, because the change callback reads Device.Package.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using uDPI.Common;
using uDPI.Device;
using uDPI.Core;
using uDPI.Log;
using uDPI.UI;

namespace DeviceSDWL1Device.Controls
{
    public class AnimatedImageControl : Image, IControl
    {
        #region Gif Source DependencyProperty
        /// <summary>
        /// Registered under the name "GifSource", as the CLR property; the change callback runs
        /// only when the value really changes.
        /// </summary>
        public static readonly DependencyProperty GifSourceProperty = DependencyProperty.Register("GifSource", typeof(string), typeof(AnimatedImageControl), new UIPropertyMetadata(string.Empty, GifSourceChanged));
        #endregion

        #region Frame Index DependencyProperty
        /// <summary>
        /// Defaults to 0, and each change moves Source to that frame; while a GIF is loaded,
        /// _Animation drives this value.
        /// </summary>
        public static readonly DependencyProperty FrameIndexProperty = DependencyProperty.Register("FrameIndex", typeof(int), typeof(AnimatedImageControl), new UIPropertyMetadata(0, ChangingFrameIndex));
        /// <summary>
        /// Holds the frames of the current GIF; while it is null, changes to FrameIndex are
        /// ignored.
        /// </summary>
        private GifBitmapDecoder _Decoder;
        /// <summary>
        /// Kept so a later load or Dispose can detach the running animation from FrameIndex.
        /// </summary>
        private Int32Animation _Animation;
        #endregion

        #region Control Implementation
        public IDPIContainer Container { get; set; }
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
                // Enabled only stores the flag and never touches IsEnabled; a call from another
                // thread writes it synchronously on the UI thread.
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
                // The field is written on the caller's thread, and only the Visibility change goes
                // through the dispatcher; false gives Collapsed, so the control also takes no
                // layout space.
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

        public string GifSource
        {
            get { return (string)GetValue(GifSourceProperty); }
            set { SetValue(GifSourceProperty, value); }
        }

        public int FrameIndex
        {
            get { return (int)GetValue(FrameIndexProperty); }
            set { SetValue(FrameIndexProperty, value); }
        }

        #region Changing Source/Frame event 
        private static void ChangingFrameIndex(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            AnimatedImageControl ctrl = obj as AnimatedImageControl;
            if (ctrl != null)
            {
                // Each animation tick arrives here with the next index.
                ctrl.ChangeFrameIndex((int)ev.NewValue);
            }
        }

        private void ChangeFrameIndex(int index)
        {
            // The animation keeps index within 0..Frames.Count-1 of this decoder.
            if (_Decoder != null)
            {
                Source = _Decoder.Frames[index];
            }
        }

        private static void GifSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            AnimatedImageControl ctrl = obj as AnimatedImageControl;
            if (ctrl != null)
            {
                ctrl.GifSourceChanged(ev.NewValue.ToString());
            }
        }

        private void GifSourceChanged(string newSource)
        {
            // Passing null detaches the old animation, so its frame range cannot drive indices
            // into the new decoder.
            if (_Animation != null)
            {
                BeginAnimation(FrameIndexProperty, null);
            }
            using (Stream imgStream = Device.Package.GetFileStream(newSource))
            {
                // OnLoad decodes the frames now, as the stream is disposed at the end of the using block.
                _Decoder = new GifBitmapDecoder(imgStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                if (_Decoder != null)
                {
                    // Shows the first frame at once, before the animation starts ticking.
                    Source = _Decoder.Frames[0];
                    int frameCounts = _Decoder.Frames.Count;
                    // Each frame gets 100 ms: for 25 frames the seconds are 25/10 = 2 and the
                    // milliseconds are (2.5 - 2) * 1000 = 500, so indices 0..24 run over 2.5 s.
                    _Animation = new Int32Animation(0, frameCounts - 1, new Duration(new TimeSpan(0, 0, 0, frameCounts / 10, (int)(((frameCounts / 10.0) - (frameCounts / 10)) * 1000))));
                    if (_Animation != null)
                    {
                        // Loops without end until the animation is removed.
                        _Animation.RepeatBehavior = RepeatBehavior.Forever;
                        BeginAnimation(FrameIndexProperty, _Animation);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Same steps as the GifSource path, but the caller owns the stream: it is not disposed
        /// here and is decoded with BitmapCacheOption.Default rather than OnLoad.
        /// </summary>
        public void InitializeImage(Stream stream)
        {
            if (_Animation != null)
            {
                BeginAnimation(FrameIndexProperty, null);
            }
            _Decoder = new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            if (_Decoder != null)
            {
                Source = _Decoder.Frames[0];
                int frameCounts = _Decoder.Frames.Count;
                _Animation = new Int32Animation(0, frameCounts - 1, new Duration(new TimeSpan(0, 0, 0, frameCounts / 10, (int)(((frameCounts / 10.0) - (frameCounts / 10)) * 1000))));
                if (_Animation != null)
                {
                    _Animation.RepeatBehavior = RepeatBehavior.Forever;
                    BeginAnimation(FrameIndexProperty, _Animation);
                }
            }
        }

        /// <summary>
        /// Does nothing; the control gets its picture only through GifSource or InitializeImage.
        /// </summary>
        public void Initialize()
        {

        }

        #region Dispose
        public void Dispose()
        {
            // Runs the disposing branch, which detaches the animation and drops the references.
            Dispose(true);
        }

        /// <summary>
        /// The running animation is removed from FrameIndex and the references are cleared.
        /// </summary>
        public virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                BeginAnimation(FrameIndexProperty, null);
                Device = null;
                Controller = null;
                Definition = null;
                _Decoder = null;
                _Animation = null;
            }
        }
        #endregion
    }
}
