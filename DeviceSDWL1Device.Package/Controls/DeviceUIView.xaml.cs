using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using uDPI.Common;
using System.IO;
using uDPI.Device;
using uDTMBase.Common;
using uDPI.DataTypes;
using uDPI.UI;
using uDPI.Log;
using uDPI.Delegates;
using uDPI.Core;
using MessageBoxResult = uDPI.Common.MessageBoxResult;

namespace DeviceSDWL1Device.Controls
{
    /// <summary>
    /// This class is the main class for UI control container in a DTM.
    /// This class is derived from UserControl class in WPF
    /// Many user controls are added to this container.
    /// DTM Device team need to identify what all user controls are required for their application.
    /// The Device team is responsible for creating layout for Device DTM.
    /// This class has methods used to update the Device DTM UI from the loaded parameter.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.UserControl" />
    /// <seealso cref="DeviceSDWL1Device.Controls.IDeviceUIView" />
    public partial class DeviceUIView : UserControl, IDeviceUIView, IDisposable
    {
        #region Private Data Members

        /// <summary>
        /// The selected index
        /// </summary>
        private int _SelectedIndex = 0;
        /// <summary>
        /// The check navigation
        /// </summary>
        private bool _CheckNavigation = false;
        /// <summary>
        /// The check tree navigation
        /// </summary>
        private bool _CheckTreeNavigation = false;
        /// <summary>
        /// The device
        /// </summary>
        private IClientDevice _Device = null;
        /// <summary>
        /// The logger
        /// </summary>
        private ILogger _Log = null;
        /// <summary>
        /// The package
        /// </summary>
        private IDPIPackage _Package = null;
        /// <summary>
        /// The dtm name
        /// </summary>
        private string _DtmName;
        /// <summary>
        /// The dtm version
        /// </summary>
        private string _DtmVersion;
        /// <summary>
        /// The DTM information
        /// </summary>
        private DtmInfo _DtmInfo = null;

        /// <summary>
        /// The close event
        /// </summary>
        public event CloseEventDelegate Close;

        /// <summary>
        /// Occurs when [menu selected].
        /// </summary>
        public event OutlookBarTreeView_Selected MenuSelected;

        #endregion Private Data Members

        #region Public Delegates

        /// <summary>
        /// Navigation menu selection event handler.
        /// </summary>
        /// <param name="menuSelected">The selected menu.</param>
        public delegate void OutlookBarTreeView_Selected(MenuDefinitionData menuSelected);

        /// <summary>
        /// Class View Model to be used by GUI.
        /// </summary>
        private DeviceViewModel _ViewModel;

        /// <summary>
        /// Gets or sets the device UI view model.
        /// </summary>
        /// <value>
        /// The device UI view model.
        /// </value>
        public DeviceViewModel ViewModel
        {
            get { return _ViewModel; }

            set
            {
                // A null value is ignored, so the current view model and DataContext stay in
                // place; Dispose clears the field itself.
                if (null != value)
                {
                    _ViewModel = value;
                    DataContext = value;
                    // The navigator bar gets the same view model explicitly so its MenuList
                    // binding resolves even if its inherited DataContext differs.
                    navigatorBar.DataContext = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is dirty.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is dirty; otherwise, <c>false</c>.
        /// </value>
        private bool IsDirty
        {
            get
            {
                if ((ViewModel == null) || (ViewModel.SelectedLauncher == null))
                    return false;

                // Assumes every launcher implements IWidget; any other type makes the cast null
                // and throws here.
                return (ViewModel.SelectedLauncher as IWidget).IsDirty;
            }
        }

        #endregion Public Delegates

        #region Constructor(s)

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceUIView()
        {
            //Init UI control
            InitializeComponent();

            // Tree selections reach navigation logic only through this event, so
            // OnTreeViewSelected does nothing if it has no subscribers.
            MenuSelected += OnNavigatorBarMenuSelected;

            // Tab moves focus around inside the panel and wraps from last to first instead of
            // leaving the control.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Cycle);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="dtmInfo">The DTM information.</param>
        /// <param name="dtmVersion">The DTM version.</param>
        public DeviceUIView(IClientDevice device, ILogger logger, DtmInfo dtmInfo, string dtmVersion) : this()
        {
            _Log = logger;
            _Device = device;
            // Dereferences device, so this constructor throws on a null device even though
            // Initialize checks for one.
            _Package = device.Package;

            _DtmName = dtmInfo.Name;
            _DtmVersion = dtmVersion;
            _DtmInfo = dtmInfo;
            // Runs after the device fields are set because the theme is read from the device
            // package.
            InitializeControlDictionary();

        }

        #endregion Constructor(s)

        #region Public Methods

        /// <summary>
        /// Build Device Specific UI from the menu group definition of the given menu.
        /// </summary>
        /// <param name="menuName">Name of the menu.</param>
        /// <returns>True on Success</returns>
        public bool Initialize(string menuName)
        {
            bool bRetVal = false;

            // Every failure path returns false and leaves ViewModel unchanged, so the caller must
            // not assume a view model exists.
            if (null == _Device)
            {
                _Log.Error("DeviceUIView::Initialize: Failed to initialize the view. Device Pinter is null");
                return bRetVal;
            }
            else
            {
                if (null == _Device.UIConfiguration)
                {
                    _Log.Error("DeviceUIView::Initialize: Failed to initialize the view. UI Configuration Pinter is null");
                    return bRetVal;
                }
            }
            
            MenuGroupDefinition menuGroupDefn 
                = _Device.UIConfiguration.GetMenuGroupDefinition(menuName);

            if (null == menuGroupDefn)
            {
                _Log.Error
                    (string.Format(
                    "DeviceUIView::Initialize: Failed to initialize the view. "
                    + "MenuGroupDefinition is not found for the menu {0}",
                    menuName));
                return bRetVal;
            }

            // Success is set before the view model is built; an exception in its constructor
            // propagates instead of returning false.
            bRetVal = true;

            //Initialize the outlook bar based on DeviceUIDefinition.xml
            ViewModel = new DeviceViewModel(menuGroupDefn, _Device, _DtmInfo,_Log);

            //Set Header Section            
            ViewModel.LoadHeaderSection(_DtmName, _DtmVersion);            
            
            return bRetVal;
        }

        /// <summary>
        /// Refreshes the view model.
        /// </summary>
        public void Refresh()
        {
            if (null != ViewModel)
            {
                ViewModel.Refresh();
            }
        }

        /// <summary>
        /// Occurs when user attempt close to the DTM window.
        /// </summary>
        /// <returns>True on success</returns>
        public bool PrepareToRelease()
        {
            bool bRetVal = true;

            // Only a dirty launcher needs a prompt; closing always proceeds, so the method returns
            // true on every path.
            if (!IsDirty)
                return bRetVal;

            if (_Device == null || _Device.ResourceProvider == null)
                return bRetVal;

            // Show message box for Not Applying parameters before closing the dtm
            String strMessage = _Device.ResourceProvider.GetString("res_ApplyMsgbox");
            String strApplicationTitle = _Device.ResourceProvider.GetString("res_ApplicationTitle");

            // Only Yes writes; No and Cancel both fall through and still allow the close.
            if (_Device.ShowMessageBox(strMessage, strApplicationTitle, MessageButtons.YesNoCancel, MessageType.Question, MessageBoxResult.Yes)
                == MessageBoxResult.Yes)
            {
                if (ViewModel != null && ViewModel.SelectedLauncher != null)
                {
                    // Write Active Widgets
                    UIWidgetCollection widgets = (ViewModel.SelectedLauncher as IWidget).Widgets;

                    DpiList<WriteSpecifier> writeList = new DpiList<WriteSpecifier>();
                    // Stays View if no widget is dirty; otherwise the mode of the last dirty
                    // widget is used for the whole batch.
                    OperationMode mode = OperationMode.View;
                    foreach (IWidget widget in widgets)
                    {
                        if (widget != null && widget.IsDirty)
                        {
                            mode = widget.Mode;
                            // The collected hot items of all dirty widgets are sent in one write.
                            writeList.AddRange(widget.Controller.GetHotItems());
                        }
                    }
                    //Write Items
                    var operationContext = new OperationContext()
                    {
                        OperationMode = mode,
                        Priority = Priorities.Low
                    };

                    // The callback ignores the result; success or failure of the write is not
                    // checked.
                    var result = _Device.Write(operationContext, writeList, (writeResult) =>
                    {
                        return;
                    });

                    // Blocks the calling thread for at most 8000 ms so the write can finish before
                    // release, then continues whether or not it completed.
                    result.AsyncWaitHandle.WaitOne(8000);
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Updates the enable state of the widgets when device connection state changed
        /// </summary>
        /// <param name="state">State value returned from the device connection</param>
        public void OnOnlineStateChanged(bool state)
        {
            // The flag and enabled state are set on the calling thread; only the widget updates
            // below are marshalled to the UI dispatcher.
            ViewModel.IsOnlineStateChangeFired = true;
            ViewModel.IsEnabled = state;

            // Widget state is changed on the UI thread because this handler may be raised from the
            // connection thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Enable/disable widgets in the widget set
                foreach (TabControlWidget item in ViewModel.WidgetSetLauncherMap)
                {
                    if (item != null)
                    {
                        item.SetControlState(state);
                    }
                }

                // Enable/disable widget
                if (null != _Device && null != _Device.WidgetCollection)
                {
                    foreach (IWidgetController controller in _Device.WidgetCollection)
                    {
                        if (null != controller && null != controller.Widget)
                        {
                            IWidget widget = controller.Widget;
                            // Cannot be true, since the enclosing condition already excludes a
                            // null widget.
                            if (null == widget)
                            {
                                _Log.Error("DeviceUIView::OnOnlineStateChanged: Failed to typecast widget as IWidget. Widget is Null");
                                continue;
                            }
                            widget.SetEnableState(state);
                        }
                    }
                }
            }));
        }

        #endregion Public Methods

        #region private Methods

        /// <summary>
        /// Initialize the color codes used in the view by reading from a resource file.
        /// </summary>
        private void InitializeControlDictionary()
        {
            // With no device, definition, package or package info, the default styles remain and
            // no error is logged.
            if (null == _Device || null == _Device.DeviceDefinition || null == _Device.Package || null == _Device.DeviceDefinition.PacakgeInfo)
                return;

            using (Stream stream = _Device.Package.GetFileStream(_Device.DeviceDefinition.PacakgeInfo.Theme))
            {
                if (stream != null)
                {
                    // The theme file must contain a ResourceDictionary as its root; any other root
                    // makes this cast throw.
                    ResourceDictionary skinResource = (ResourceDictionary)XamlReader.Load(stream);
                    // Merged into this control's resources so theme keys override defaults for
                    // every child view.
                    Resources.MergedDictionaries.Add(skinResource);
                    stream.Close();
                }
                else
                    _Log.Error("DeviceUIView:: InitializeControlDictionary : Failed to load Theme file.");
            }
        }

        /// <summary>
        /// This event handler gets fired when user select a outlook menu item.
        /// </summary>
        /// <param name="currentMenu">The menu selected.</param>
        private void OnNavigatorBarMenuSelected(MenuDefinitionData currentMenu)
        {
            // A group was picked rather than a page: the first child is marked as launcher
            // instead, and its own selection re-enters this handler to launch it.
            if (null != currentMenu && currentMenu.Children != null && currentMenu.Children.Count > 0)
            {
                if (ViewModel.SelectedMenu != null && ViewModel.SelectedMenu.Children != null && ViewModel.SelectedMenu.Children.Count > 0)
                {
                    currentMenu.Children[0].IsLauncher = true;
                    ViewModel.SelectedMenu.IsLauncher = false;
                }
                return;
            }

            // Set the tab selection index
            ViewModel.SetTabItemIndex();

            try
            {
                if (ViewModel.SelectedLauncher != null)
                {
                    // Only dirty pages in Data mode prompt; all other cases switch page
                    // immediately.
                    if ((ViewModel.SelectedLauncher as TabControlWidget).IsDirty && (ViewModel.SelectedLauncher as TabControlWidget).Mode == OperationMode.Data)
                    {
                        // Deferred so the prompt appears after the current selection change
                        // finishes; the tree already shows the new item while the box is open.
                        Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            // Suppresses OnTreeViewSelected while the selection is being restored
                            // or changed below, so this handler does not run again for it.
                            _CheckNavigation = true;
                            if (_Device == null || _Device.ResourceProvider == null)
                                return;

                            // Show message box for Not Applying parameters in the current tab page
                            String strMessage = _Device.ResourceProvider.GetString("res_ApplyMsgbox");
                            String strApplicationTitle = _Device.ResourceProvider.GetString("res_ApplicationTitle");
                            MessageBoxResult msgBoxResult = _Device.ShowMessageBox(strMessage, strApplicationTitle, MessageButtons.YesNoCancel, MessageType.Question, MessageBoxResult.Yes);

                            // Cancel restores the previous group index, tree item and page, then
                            // relaunches it so the user stays on unsaved data.
                            if (msgBoxResult == MessageBoxResult.Cancel)
                            {
                                // On cancel, revert to the previous selection
                                currentMenu.IsLauncher = false;
                                ViewModel.SelectedMenu.IsLauncher = true;
                                navigatorBar.SelectedIndex = _SelectedIndex;
                                ViewModel.TreeSelectedItem = ViewModel.SelectedMenu;
                                (ViewModel.SelectedLauncher as TabControlWidget).RemoveAll();
                                ViewModel.LaunchWidget(ViewModel.SelectedMenu);
                                ViewModel.SetFocusedTabItem(ViewModel.TabSelectedIndex);
                                viewHost.Focus();
                                return;
                            }
                            else if (msgBoxResult == MessageBoxResult.Yes)
                            {
                                // Write all the registered items
                                ViewModel.WriteAllWidgetItems();
                            }
                            else
                            {
                                // Clear hot items
                                ViewModel.ClearHotItems();

                                TabControlWidget tabWidget = ViewModel.SelectedLauncher as TabControlWidget;

                                // Clear HOT styles.
                                if (tabWidget != null && !tabWidget.IsDirty)
                                    tabWidget.ClearTabControlHotStyle();
                            }

                            (ViewModel.SelectedLauncher as TabControlWidget).RemoveAll();
                            ViewModel.LaunchWidget(currentMenu);
                            ViewModel.SetFocusedTabItem(0);
                            return;
                        }));
                    }
                    else
                    {
                        (ViewModel.SelectedLauncher as TabControlWidget).RemoveAll();
                        ViewModel.LaunchWidget(currentMenu);
                        ViewModel.SetFocusedTabItem(0);
                    }
                }
                else
                {
                    // First launch: there is no page yet to remove or ask about.
                    ViewModel.LaunchWidget(currentMenu);
                }
            }
            catch (Exception exception)
            {
                _Log.Fatal("DeviceUIView :: OnNavigatorBarMenuSelected : Exception while navigating " + (exception.InnerException ?? exception).Message);
            }
        }

        /// <summary>
        /// Called when [tree view selected].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnTreeViewSelected(object sender, RoutedEventArgs e)
        {
            // The widget stack is cleared on every tree selection, before any check, including
            // when navigation is suppressed.
            ViewModel.WidgetStack.Clear();
            if (MenuSelected == null)
            {
                return;
            }

            TreeView srcObj = e.Source as TreeView;

            if (null != srcObj)
            {
                if (null != srcObj.SelectedItem && null != ViewModel)
                {
                    if (!_CheckNavigation)
                    {
                        MenuDefinitionData selectedItem = srcObj.SelectedItem as MenuDefinitionData;
                        if (null != selectedItem)
                        {
                            if (selectedItem.IsMenuItem)
                            {
                                // Direct menu items launch at once; group nodes below either defer
                                // to their first child or are ignored.
                                MenuSelected(selectedItem);
                            }
                            else
                            {
                                // A mouse click on a group only moves the selection to its first
                                // child; that child's own Selected event then launches it.
                                if (selectedItem.Children.Count > 0 && _CheckTreeNavigation)
                                {
                                    _CheckTreeNavigation = false;
                                    selectedItem.Children.ForEach((MenuDefinitionData C) => { C.IsLauncher = false; });
                                    selectedItem.Children[0].IsLauncher = true;
                                    ViewModel.SelectedMenu.IsLauncher = false;
                                }
                                else
                                {
                                    if (!selectedItem.IsMenuItem)
                                    {
                                        // Keyboard or programmatic selection of a group launches
                                        // its first child directly; this assumes the group has
                                        // children.
                                        MenuSelected(selectedItem.Children[0]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Handles the Click event of the buttonApply control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnApply(object sender, RoutedEventArgs e)
        {
            ViewModel.WriteActiveWidgetItems();
        }

        /// <summary>
        /// Handler functionality to write all owned widgets of the DTM.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void OnApplyAll(object sender, RoutedEventArgs e)
        {
            ViewModel.WriteAllWidgetItems();
        }

        /// <summary>
        /// Handles the Click event of the buttonCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            if (Close == null)
            {
                return;
            }

            Close();
        }

        /// <summary>
        /// Handles the PreviewMouseLeftButtonDown event of the navigatorBar control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Saves the current group index before the click changes it, so a Cancel in the
            // unsaved prompt can restore it.
            _SelectedIndex = navigatorBar.SelectedIndex;
            // A new click ends any suppression left from an earlier prompt.
            _CheckNavigation = false;
            TabControl srcObj = e.Source as TabControl;

            if (null != srcObj)
            {
                if (null != srcObj.SelectedContent && null != ViewModel)
                {
                    if (!_CheckNavigation)
                    {
                        MenuDefinitionData selectedItem = srcObj.SelectedContent as MenuDefinitionData;
                        if (null != selectedItem)
                        {
                            // Marks the current group so a tree selection made during this click
                            // is treated as a direct menu item.
                            selectedItem.IsMenuItem = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the OnMouseLeftButtonDown event of the OutlookBarTreeView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Tells OnTreeViewSelected the selection came from a mouse click rather than from code
            // or keyboard.
            _CheckTreeNavigation = true;
        }

        /// <summary>
        /// Handles the event for preventing control navigation using ctrl+Tab and ctrl+Shift+Tab combination. 
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Tab and Ctrl+Shift+Tab are swallowed so they cannot switch groups and skip the
            // unsaved-changes check.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Tab)
            {
                e.Handled = true;
            }
            else if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && e.Key == Key.Tab)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the OnSelectionChanged event of the navigatorBar control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnNavigatorBarSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl srcObj = e.Source as TabControl;

            if (null != srcObj)
            {
                if (null != srcObj.SelectedContent && null != ViewModel)
                {
                    if (!_CheckNavigation)
                    {
                        MenuDefinitionData selectedItem = srcObj.SelectedContent as MenuDefinitionData;
                        if (null != selectedItem)
                        {
                            // A group change through the tab strip clears the flag, so tree
                            // selections are handled as group nodes.
                            selectedItem.IsMenuItem = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the OntvNavigationLoaded event of the Treeview control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OntvNavigationLoaded(object sender, RoutedEventArgs e)
        {
            TreeView treeView = navigatorBar.Template.FindName("tvNavigation", navigatorBar) as TreeView;
            if (null == treeView)
            {
                return;
            }
            // Only the first top-level node is searched for the page to open first, down to three
            // levels deep.
            TreeViewItem treeViewItem = treeView.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
            if (null == treeViewItem)
            {
                return;
            }

            foreach (var item in treeViewItem.Items)
            {
                TreeViewItem tvChild = treeViewItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

                if (null != tvChild)
                {
                    // The first item flagged IsFirstInGroup is selected and launched, and the
                    // search stops there.
                    if ((item as MenuDefinitionData).IsFirstInGroup)
                    {
                        tvChild.IsSelected = true;
                        MenuSelected(item as MenuDefinitionData);
                        return;
                    }
                    else if (tvChild.Items.Count > 0)
                    {
                        foreach (var child in tvChild.Items)
                        {
                            TreeViewItem tvGrandChild = tvChild.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;

                            if (null != tvGrandChild)
                            {
                                if ((child as MenuDefinitionData).IsFirstInGroup)
                                {
                                    tvGrandChild.IsSelected = true;
                                    MenuSelected(child as MenuDefinitionData);
                                    return;
                                }
                                else if (tvGrandChild.Items.Count > 0)
                                {
                                    foreach (var grandChild in tvGrandChild.Items)
                                    {
                                        TreeViewItem tvGreatGrandChild = tvGrandChild.ItemContainerGenerator.ContainerFromItem(grandChild) as TreeViewItem;
                                        if (null != tvGreatGrandChild)
                                        {
                                            if ((grandChild as MenuDefinitionData).IsFirstInGroup)
                                            {
                                                tvGreatGrandChild.IsSelected = true;
                                                MenuSelected(grandChild as MenuDefinitionData);
                                                return;
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Dispose_Members
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposable">true if the disposable is required; otherwise, false.</param>
        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (null != navigatorBar)
                {
                    TreeView treeView = navigatorBar.Template.FindName("tvNavigation", navigatorBar) as TreeView;
                    if (null != treeView)
                    {
                        TreeViewItem item = treeView.ItemContainerGenerator.ContainerFromItem(treeView.Items.CurrentItem) as TreeViewItem;
                        if (null != item)
                        {
                            item.Selected -= OnTreeViewSelected;
                        }
                    }
                    MenuSelected -= OnNavigatorBarMenuSelected;
                    navigatorBar.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
                    navigatorBar.PreviewKeyDown -= OnPreviewKeyDown;
                }
                if (null != gdParameter)
                {
                    gdParameter.Children.Remove(navigatorBar);
                    // Names are unregistered so the released elements are no longer reachable
                    // through FindName.
                    UnregisterName("navigatorBar");
                    navigatorBar = null;
                    gdParameter.Children.Remove(viewHost);
                    UnregisterName("viewHost");
                    viewHost = null;
                    UnregisterName("gdParameter");
                    gdParameter = null;
                }

                if (null != ViewModel)
                {
                    ViewModel.Dispose();
                    // The field is cleared, as the setter ignores null, so a second Dispose does
                    // not dispose the model again.
                    _ViewModel = null;
                }

                _Device = null;
                _Package = null;
            }
        }
        #endregion

    }
}
