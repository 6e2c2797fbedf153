/*
 * Detaches this host's size-change handler from its hosted WPF child during disposal, then lets
 * the base ElementHost finish its own cleanup.
 */
using System;
using System.Windows.Forms.Integration;
using System.Windows;

namespace SDWL1DeviceDTM.UI
{
    public class DTMUIElementHost : ElementHost
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                var frameworkElement = Child as FrameworkElement;
                if (frameworkElement != null)
                {                   
                    // The handler is looked up by method name on this instance; delegate equality
                    // compares target and method, so this new delegate removes a matching earlier
                    // subscription.
                    SizeChangedEventHandler sizeChangedHandler = (SizeChangedEventHandler)Delegate.CreateDelegate(typeof(SizeChangedEventHandler), this, "childFrameworkElement_SizeChanged");
                    frameworkElement.SizeChanged -= sizeChangedHandler;                    
                }
            }
            
            base.Dispose(disposing);

        }
    }
}
