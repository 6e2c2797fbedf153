/*
 * Backs a device view. It builds a localized menu tree with icons from a menu group, opens one
 * cached tab control per chosen menu, and tracks popup and method dialogs on a shared stack that
 * decides when the main view becomes usable again. Frame events from the device push popups and
 * method dialogs. Their close events pop them and reactivate the topmost remaining widget
 * controller. Apply and Apply All flags are recomputed from the tabs' dirty state after selection
 * changes, hot-state changes, writes and message boxes. Writes run asynchronously through widget
 * controllers, and Dispose sets a flag that late write callbacks check before doing anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

using System.Windows.Controls;
using System.Windows.Markup;

using System.Windows.Media.Animation;
using uDPI.Localization;
using uDPI.DataTypes;
using uDPI.Data;
using uDPI.Common;
using uDPI.Core;

using uDPI.Device;


using uDPI.Configuration;
using uDPI.Log;

using uDTMBase.Common;


using uDPI.UI;
using uDPI;
using uDPI.Delegates;
using System.IO;
using System.Linq;
using System.Text;

namespace DeviceSDWL1Device.Controls
{
    public class DeviceViewModel : DPIBase
    {
        private object _SelectedMethodLauncher = null;
        private object _TreeSelectedItem = null;
        private object _SelectedPopupLauncher = null;
        private object _SelectedLauncher = null;
        public bool _ApplyEnable = false;
        public bool _ApplyAllEnable = false;
        private int _TabSelectedIndex = 0;
        /// <summary>
        /// Set from outside together with IsEnabled. While it is true, each tab control that
        /// LaunchWidget builds afterwards gets SetControlState with the stored IsEnabled value.
        /// </summary>
        private bool _IsOnlineStateChangeFired = false;
        private bool _IsEnabled = false;
        /// <summary>
        /// Set first thing in Dispose. The write callback in WriteWidget checks it and returns
        /// without touching the view once it is set.
        /// </summary>
        private bool _IsDisposed = false;

        /// <summary>
        /// Root node built in the constructor; the top-level elements of the menu group become its
        /// children.
        /// </summary>
        private MenuDefinitionData _MenuList = null;
        private IClientDevice _Device = null;
        private IResourceProvider _ResourceProvider = null;
        private IDPIPackage _Package = null;
        private Overlay _Overlay = null;
        /// <summary>
        /// Shared LIFO stack of open Overlay and MethodOverlay instances. ShowOverlay and
        /// ShowMethodOverlay push onto it and the two close handlers pop from it. An empty stack is
        /// the only state in which the close handlers leave DeviceViewEnabled true.
        /// </summary>
        private Stack _WidgetStack = null;
        private MethodOverlay _MethodOverlay = null;
        /// <summary>
        /// Cache of tab controls keyed by menu name, so revisiting a menu reuses its tab control
        /// instead of building it again.
        /// </summary>
        private TabControlWidgetCollection _WidgetSetLauncherMap;
        /// <summary>
        /// Set at the end of LaunchWidget. The write callback in WriteWidget compares its Name to
        /// device_root_menu_VO to decide whether maintenance tab switching applies.
        /// </summary>
        private MenuDefinitionData _SelectedMenu = null;
        public MenuDefinitionData SelectedMenu
        {
            get { return _SelectedMenu; }
            set { _SelectedMenu = value; }
        }
        /// <summary>
        /// Mode string from the menu group. In LaunchWidget only the exact value Online maps to
        /// OperationMode.Online; any other value, null included, gives Local. The string itself is
        /// passed unchanged to the header, popup and method widgets.
        /// </summary>
        string _Mode;

        /// <summary>
        /// Plain flag without change notification. It is false while any popup or method dialog is
        /// on the stack and true again only once the stack is empty.
        /// </summary>
        private bool _DeviceViewEnabled = true;
        public bool DeviceViewEnabled
        {
            get { return _DeviceViewEnabled; }
            set { _DeviceViewEnabled = value; }
        }
        private bool _OverlayEnable = true;

        /// <summary>
        /// ShowMethodOverlay clears this flag, and every method close sets it back to true, even
        /// when another method dialog stays on the stack.
        /// </summary>
        public bool OverlayEnable
        {
            get { return _OverlayEnable; }
            set { _OverlayEnable = value; }
        }
        public int TabSelectedIndex
        {
            get { return _TabSelectedIndex; }
            set { _TabSelectedIndex = value; }
        }

        public Stack WidgetStack
        {
            get { return _WidgetStack; }
            set { _WidgetStack = value; }
        }
        public object SelectedLauncher
        {
            get { return _SelectedLauncher; }
            set
            {
                _SelectedLauncher = value;
                base.OnPropertyChanged("SelectedLauncher");
            }
        }

        public object SelectedPopupLauncher
        {
            get { return _SelectedPopupLauncher; }
            set
            {
                _SelectedPopupLauncher = value;
                base.OnPropertyChanged("SelectedPopupLauncher");
            }
        }

        public object SelectedMethodLauncher
        {
            get { return _SelectedMethodLauncher; }
            set
            {
                _SelectedMethodLauncher = value;
                base.OnPropertyChanged("SelectedMethodLauncher");
            }
        }

        public MenuDefinitionData MenuList
        {
            get { return _MenuList; }
            set
            {
                _MenuList = value;
                base.OnPropertyChanged("MenuList");
            }
        }

        public object TreeSelectedItem
        {
            get { return _TreeSelectedItem; }
            set
            {
                _TreeSelectedItem = value;
                base.OnPropertyChanged("TreeSelectedItem");
            }
        }

        public bool IsOnlineStateChangeFired
        {
            get { return _IsOnlineStateChangeFired; }
            set { _IsOnlineStateChangeFired = value; }
        }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { _IsEnabled = value; }
        }

        public bool ApplyEnable
        {
            get { return _ApplyEnable; }
            set { _ApplyEnable = value; base.OnPropertyChanged("ApplyEnable"); }
        }

        public bool ApplyAllEnable
        {
            get { return _ApplyAllEnable; }
            set { _ApplyAllEnable = value; base.OnPropertyChanged("ApplyAllEnable"); }
        }

        public string ApplyBtnContent { get; set; }
        public string ApplyAllBtnContent { get; set; }
        public string CancelBtnContent { get; set; }

        public TabControlWidgetCollection WidgetSetLauncherMap
        {
            get { return _WidgetSetLauncherMap; }
            set { _WidgetSetLauncherMap = value; }
        }

        /// <summary>
        /// Passed unchanged into every Overlay and MethodOverlay created by this view model.
        /// </summary>
        DtmInfo _DtmInfo = null;
        public object HeaderContent { get; set; }

        public int DeviceType
        {
            get { return _DeviceType; }
            set { _DeviceType = value; }
        }
        private int _DeviceType = -1;

        /// <summary>
        /// Order matters here. _ResourceProvider and _Package must be assigned before
        /// AddSubElements, because it localizes labels through the provider and loads icons through
        /// the package. The three event subscriptions at the end make the device hold references to
        /// this instance until Dispose removes them.
        /// </summary>
        public DeviceViewModel(MenuGroupDefinition menuGroup, IClientDevice device, DtmInfo dtmInfo, ILogger logger)
            : base(logger)
        {
            _Log = logger;
            _DtmInfo = dtmInfo;
            _MenuList = new MenuDefinitionData();
            _Device = device;
            _ResourceProvider = device.ResourceProvider;

            _Mode = menuGroup.Mode;
            _Package = device.Package;

            // Builds the whole menu tree once, with labels resolved in the current language.
            // OnLanguageChanged later refreshes only the three button texts, not these menu
            // labels.
            AddSubElements(_MenuList, menuGroup.Children);
            ApplyLabels();

            _WidgetStack = new Stack();
            _WidgetSetLauncherMap = new TabControlWidgetCollection();
            _Device.FrameUi.ShowPopup += new ShowPopupDelegate(ShowOverlay);
            _Device.FrameUi.ShowMethod += new ShowMethodDelegate(ShowMethodOverlay);
            _Device.ResourceProvider.LanguageChanged += new LanguageChangedDelegate(OnLanguageChanged);
        }

        /// <summary>
        /// Wraps the header in a placeholder launcher whose key is the plain concatenation of name
        /// and version; for example, DTM and 1.2 give DTM1.2. HeaderContent is an auto-property, so
        /// its change is raised by hand, and Dispose disposes this launcher.
        /// </summary>
        public void LoadHeaderSection(string dtmName, string dtmVersion)
        {
            IWidgetLauncher widgetLauncher = new WidgetPlaceHolderControl();

            if (widgetLauncher == null)
            {
                _Log.Error("DeviceViewModel::LoadHeaderSection: widgetLauncher is NULL.");
                return;
            }
            widgetLauncher.Device = _Device;
            widgetLauncher.Launch(dtmName + dtmVersion, _Mode);
            HeaderContent = widgetLauncher;
            base.OnPropertyChanged("HeaderContent");

        }

        /// <summary>
        /// A menu name already in the cache reuses its tab control after Initialize and
        /// RefreshTabItems. Otherwise a new tab control is built, wired to the selection and
        /// hot-state handlers, and cached. If the active widget is mainte_main_menu, its tabs are
        /// then switched by maintenance mode. The Apply flags are recomputed next, and the menu is
        /// stored last.
        /// </summary>
        public void LaunchWidget(MenuDefinitionData selectedMenu)
        {
            TabControlWidget tabWidget = null;

            if (_WidgetSetLauncherMap != null && _WidgetSetLauncherMap.Contains(selectedMenu.Name))
            {
                tabWidget = _WidgetSetLauncherMap[selectedMenu.Name] as TabControlWidget;
                tabWidget.Initialize(); tabWidget.RefreshTabItems();
            }
            else
            {
                tabWidget = new TabControlWidget() { Name = selectedMenu.Name, Logger = _Log };
                tabWidget.Device = _Device;
                tabWidget.Mode = _Mode == "Online" ? OperationMode.Online : OperationMode.Local;
                tabWidget.BuildWidget(selectedMenu.Name);
                tabWidget.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(OnSelectionChanged);
                tabWidget.WidgetHotStateChanged += new WidgetHotStateChangeDelegate(OnWidgetHotStateChanged);
                _WidgetSetLauncherMap.Add(tabWidget);

                // Only newly built tab controls get the stored online enable state here; a cached
                // one keeps the state it already had.
                if (_IsOnlineStateChangeFired)
                {
                    tabWidget.SetControlState(_IsEnabled);
                }
            }

            SelectedLauncher = tabWidget;
            // The ActiveWidget check keeps SetTabEnable from running on a tab control with no
            // active widget. Any widget other than mainte_main_menu only leads to a log entry.
            if (SelectedLauncher != null && (SelectedLauncher as TabControlWidget).ActiveWidget != null)
            {
                _Log.Error("DeviceViewModel::LaunchWidget: call inside SelectedLauncher");
                Widget dtmWidget = (SelectedLauncher as TabControlWidget).ActiveWidget as Widget;
                if (dtmWidget != null && dtmWidget.WidgetDefinition.Name == "mainte_main_menu")
                {
                    SetTabEnable(dtmWidget);
                }
                else
                {
                    _Log.Error("DeviceViewModel::LaunchWidget:dtmWidget is null ");
                }
            }
            SetActionAreaStatus();
            this._SelectedMenu = selectedMenu;
        }

        /// <summary>
        /// Each popup gets a new Overlay, which is pushed onto the shared stack and becomes the
        /// current popup, disabling the main view. _Overlay holds only the newest overlay.
        /// </summary>
        private void ShowOverlay(string popupName)
        {
            _Overlay = new Overlay(_Device, _DtmInfo, _Log);
            _Overlay.Launch(popupName, _Mode);
            _Overlay.CloseOverlayClicked += new CloseOverlayEventHandler(OnOverlayClosed);
            SelectedPopupLauncher = _Overlay;
            _WidgetStack.Push(_Overlay);
            DeviceViewEnabled = false;
        }

        private void ShowMethodOverlay(string methodPopupName)
        {
            // If any of these is missing, only an error is logged: nothing is pushed and no flags
            // change.
            if (_Device == null || _Device.ResourceProvider == null || _Device.UIConfiguration == null || _Device.ControlFactory == null)
            {
                _Log.Error(string.Format("DeviceViewModel :: ShowMethodOverlay : Failed to launch method widget for {0}. Device or Configuration is Null", methodPopupName));
                return;
            }

            // A method dialog also disables the popup overlay (OverlayEnable), so only the topmost
            // method can be used.
            _MethodOverlay = new MethodOverlay(_Device, _DtmInfo, _Log);
            _MethodOverlay.LaunchMethodWidget(methodPopupName, _Mode);
            _MethodOverlay.CloseMethodOverlayClicked += new CloseMethodOverlayEventHandler(OnCloseMethodOverlayClicked);
            SelectedMethodLauncher = _MethodOverlay;
            _WidgetStack.Push(_MethodOverlay);
            // Assigns false to both flags in one statement. OverlayEnable is set back only by
            // OnCloseMethodOverlayClicked.
            DeviceViewEnabled = OverlayEnable = false;
        }

        /// <summary>
        /// Asks the active tab's widget controller to refresh its items, then asks the device to
        /// refresh all widgets. A missing launcher, active widget or controller ends the method
        /// after logging, so the device-wide refresh is skipped as well.
        /// </summary>
        public void Refresh()
        {
            if (SelectedLauncher == null || (SelectedLauncher as TabControlWidget).ActiveWidget == null)
            {
                _Log.Error("DeviceViewModel::RefreshActiveWidget:Parameterize View Model is null");
                return;
            }
            Widget dtmWidget = (SelectedLauncher as TabControlWidget).ActiveWidget as Widget;
            if (dtmWidget == null || dtmWidget.Controller == null)
            {
                _Log.Error("DeviceViewModel::RefreshActiveWidget:Parameterize Active Widget is null");
                return;
            }
            dtmWidget.Controller.RefreshWidgetItems();

            if (_Device != null)
            {
                _Device.RefreshWidgets();
            }
 
        }

        /// <summary>
        /// Returns a frozen bitmap decoded from a package file, or null when there is no package or
        /// the package yields no stream. Freezing makes the image usable from threads other than
        /// the one that created it.
        /// </summary>
        protected System.Windows.Media.ImageSource GetImageSource(string fileName)
        {
            if (_Package == null)
            {
                _Log.Error("DeviceViewModel::GetImageSource: _DtmUIApplication or _Package Pointer is NULL");
                return null;
            }

            System.Windows.Media.Imaging.BitmapImage image = null;
            using (System.IO.Stream stream = _Package.GetFileStream(fileName))
            {
                if (stream != null)
                {
                    image = new System.Windows.Media.Imaging.BitmapImage();

                    image.BeginInit();
                    // With CacheOption OnLoad, EndInit decodes the whole image, as the stream is
                    // disposed right after it.
                    image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    image.Freeze();
                    stream.Close();
                    return image;
                }
                else
                {
                    _Log.Error(string.Format("DeviceViewModel::GetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", fileName));
                }
            }
            return image;
        }

        /// <summary>
        /// Recursively copies configuration elements into MenuDefinitionData children of menuList,
        /// localizing each label and loading its small icon when a path is given. Each element is
        /// cast directly to MenuItemDefinition, so the collection must hold only those. Elements
        /// whose TypeOf is not Menu are marked as menu items with launcher and group flags, and
        /// only MenuDefinition elements are descended into. For example, a menu holding two items
        /// gives one child node with two item nodes.
        /// </summary>
        private MenuDefinitionData AddSubElements(MenuDefinitionData menuList, ReadOnlyObservableConfigurationElementCollection menuCollection)
        {
            foreach (IConfigurationElement menu in menuCollection)
            {
                MenuItemDefinition itemData = (MenuItemDefinition)menu;
                MenuDefinitionData data = new MenuDefinitionData();
                data.Name = itemData.Name;
                data.Label = _ResourceProvider.GetString(itemData.Label);
                data.Children = new List<MenuDefinitionData>();

                if (itemData.SmallIconPath != null)
                {
                    System.Windows.Media.ImageSource imageSource = GetImageSource(itemData.SmallIconPath);

                    if (imageSource != null)
                    {
                        data.ImageSource = imageSource;
                    }
                    else
                    {
                        _Log.Error("DeviceViewModel::AddSubElements: Failed to load Method small icon path. Image source is Null");
                    }
                }

                if (itemData != null && itemData.TypeOf != "Menu")
                {
                    data.IsLauncher = itemData.IsLauncher;
                    data.IsFirstInGroup = itemData.IsFirstInGroup;
                    data.IsMenuItem = true;
                }

                menuList.Children.Add(data);

                if (itemData is MenuDefinition)
                    AddSubElements(data, itemData.Children);
            }
            return menuList;
        }

        /// <summary>
        /// Recomputes the Apply flags, records the index of the newly active widget, then pushes
        /// that index back into the tab control's SelectedIndex, in that order.
        /// </summary>
        private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SetActionAreaStatus();
            SetTabItemIndex();
            SetFocusedTabItem(_TabSelectedIndex);
        }

        /// <summary>
        /// Only the Apply flags depend on a widget's hot state, so they are all that is recomputed
        /// here.
        /// </summary>
        private void OnWidgetHotStateChanged()
        {
            SetActionAreaStatus();
        }

        private void OnLanguageChanged(string culture)
        {
            ApplyLabels();
        }

        /// <summary>
        /// Reads the three button texts through _Device.ResourceProvider, so the device must be
        /// set. It is called from the constructor and on each language change.
        /// </summary>
        private void ApplyLabels()
        {
            ApplyBtnContent = _Device.ResourceProvider.GetString("res_Apply");
            ApplyAllBtnContent = _Device.ResourceProvider.GetString("res_ApplyAll");
            CancelBtnContent = _Device.ResourceProvider.GetString("res_Close");
        }

        /// <summary>
        /// Treats the current launcher as an IWidget and asks each child widget in its Widgets
        /// collection to clear its hot items, skipping null entries.
        /// </summary>
        public void ClearHotItems()
        {
            if (SelectedLauncher == null)
            {
                _Log.Error("DeviceViewModel :: LaunchMethodWidget : ViewModel Or ViewModel.SelectedLauncher is Null");
                return;
            }

            UIWidgetCollection widgetList = (SelectedLauncher as IWidget).Widgets;
            if (widgetList != null)
            {
                foreach (IWidget widget in widgetList)
                {
                    if (widget != null)
                        widget.ClearHotItems();
                }
            }
        }

        /// <summary>
        /// Both flags are reset first, so an observer device or a missing launcher always leaves
        /// Apply and Apply All off. Apply follows the dirty state of the selected tab's named
        /// widget. Apply All turns on only when there is more than one tab and some tab widget is
        /// dirty. For example, three tabs with only the second dirty give ApplyAllEnable true,
        /// while a single dirty tab leaves it false.
        /// </summary>
        public void SetActionAreaStatus()
        {
            ApplyAllEnable = false;
            ApplyEnable = false;

            if (_Device != null && _Device.IsObserver == true)
            {
                return;
            }

            if (SelectedLauncher == null) 
            {
                return;
            }

            TabItem selectedWidget = (SelectedLauncher as TabControl).SelectedItem as TabItem;
            if (selectedWidget != null)
            {
                IWidget widget = selectedWidget.Content as IWidget;
                if (widget != null && !string.IsNullOrEmpty(widget.WidgetName))
                {
                    ApplyEnable = widget.IsDirty;
                }
            }

            if ((SelectedLauncher as TabControl).Items.Count > 1)
            {
                foreach (TabItem item in (SelectedLauncher as TabControl).Items)
                {
                    if (item != null)
                    {
                        IWidget widget = item.Content as IWidget;
                        if (widget != null && widget.IsDirty)
                        {
                            ApplyAllEnable = widget.IsDirty;
                            // The first dirty tab is enough to decide, so the scan stops there.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the position of the active widget in the launcher's Widgets list; for example,
        /// widgets A, B and C with B active give 1. With no launcher, no active widget, or at most
        /// one widget, the stored index keeps its old value.
        /// </summary>
        public void SetTabItemIndex()
        {
            if (SelectedLauncher == null)
                return;

            var tabLauncher = SelectedLauncher as TabControlWidget;
            if (tabLauncher == null || tabLauncher.Widgets == null || tabLauncher.Widgets.Count <= 1)
                return;

            var activeWidget = (SelectedLauncher as TabControlWidget).ActiveWidget;
            if (activeWidget == null)
                return;

            _TabSelectedIndex = tabLauncher.Widgets.Select((item, index) => new { Item = item, Index = index }).First(i => i.Item == activeWidget).Index;
        }

        /// <summary>
        /// Selects the given index only when the tab control has more than one item, so single-tab
        /// controls are never changed here.
        /// </summary>
        public void SetFocusedTabItem(int tabSelectedIndex)
        {
            if (SelectedLauncher == null) 
                return;

            var tabControl = SelectedLauncher as TabControl;
            if (tabControl == null || tabControl.Items == null || tabControl.Items.Count <= 1)
                return;

            tabControl.SelectedIndex = tabSelectedIndex;
        }

        /// <summary>
        /// The popup and method dialogs share one LIFO stack. Closing pops the top entry; the
        /// topmost popup left on it becomes current. The main view is enabled again only when the
        /// stack is empty.
        /// </summary>
        private void OnOverlayClosed(object sender)
        {
            if (SelectedPopupLauncher != null)
            {
                (SelectedPopupLauncher as Overlay).Dispose();
            }
            if (_WidgetStack != null && _WidgetStack.Count > 0)
            {
                _WidgetStack.Pop();
            }
            if (_WidgetStack.Count == 0)
            {
                SelectedPopupLauncher = null;
                DeviceViewEnabled = true;
            }
            else
            {
                // A Stack enumerates from top to bottom, so this yields the topmost popup still
                // open, or null when only method dialogs remain.
                SelectedPopupLauncher = _WidgetStack.OfType<Overlay>().FirstOrDefault();
            }

            if (SelectedLauncher == null)
                return;

            // Focus goes back to the current popup's active widget controller when it has one, and
            // otherwise to the main tab control's active widget controller. Nothing is activated
            // when there is no main launcher.
            if (SelectedPopupLauncher != null && SelectedPopupLauncher is Overlay && (SelectedPopupLauncher as Overlay).SelectedLauncher != null && (SelectedPopupLauncher as Overlay).SelectedLauncher.ActiveWidget != null && (SelectedPopupLauncher as Overlay).SelectedLauncher.ActiveWidget.Controller != null)
                (SelectedPopupLauncher as Overlay).SelectedLauncher.ActiveWidget.Controller.Activate();
            else if ((SelectedLauncher is TabControlWidget) && (SelectedLauncher as TabControlWidget).ActiveWidget != null && (SelectedLauncher as TabControlWidget).ActiveWidget.Controller != null)
            {
                (SelectedLauncher as TabControlWidget).ActiveWidget.Controller.Activate();
            }
        }

        /// <summary>
        /// Mirrors OnOverlayClosed for method dialogs: it disposes the current method overlay, pops
        /// the top entry, and chooses the next current method dialog and the view's enable state.
        /// </summary>
        private void OnCloseMethodOverlayClicked(object sender)
        {
            if (SelectedMethodLauncher != null)
            {
                (SelectedMethodLauncher as MethodOverlay).Dispose();
            }
            if (_WidgetStack != null && _WidgetStack.Count > 0)
            {
                _WidgetStack.Pop();
            }
            // When the stack is empty or the next entry down is a popup Overlay, the topmost
            // method dialog left below it, if any, becomes current.
            if (_WidgetStack.Count == 0 || _WidgetStack.Peek() is Overlay)
            {
                SelectedMethodLauncher = _WidgetStack.OfType<MethodOverlay>().FirstOrDefault();
                DeviceViewEnabled = true;
            }
            else
            {
                // When the top entry is not a popup, that entry itself becomes the current method
                // dialog.
                SelectedMethodLauncher = _WidgetStack.Peek();
            }
            // The view is enabled again only when the stack is empty. A popup or method dialog
            // left on it undoes the enable call in the previous branch.
            if (_WidgetStack.Count > 0)
            {
                DeviceViewEnabled = false;
            }
            // Any method close lets popups be used again, even when another method dialog is still
            // open.
            OverlayEnable = true;

            if (SelectedLauncher == null)
                return;

            // Uses the same activation order as OnOverlayClosed: the current popup's widget first,
            // otherwise the main tab's active widget.
            if (SelectedPopupLauncher != null && SelectedPopupLauncher is Overlay && (SelectedPopupLauncher as Overlay).SelectedLauncher != null && (SelectedPopupLauncher as Overlay).SelectedLauncher.ActiveWidget != null && (SelectedPopupLauncher as Overlay).SelectedLauncher.ActiveWidget.Controller != null)
            {
                (SelectedPopupLauncher as Overlay).SelectedLauncher.ActiveWidget.Controller.Activate();
            }
           else if ((SelectedLauncher is TabControlWidget) && (SelectedLauncher as TabControlWidget).ActiveWidget != null && (SelectedLauncher as TabControlWidget).ActiveWidget.Controller != null)
            {
                (SelectedLauncher as TabControlWidget).ActiveWidget.Controller.Activate();
            }
        }


        /// <summary>
        /// Writes every dirty widget of the current tab control. Items flagged invalid are first
        /// listed in a message box, and the writes still go ahead afterwards.
        /// </summary>
        public void WriteAllWidgetItems()
        {
            if (SelectedLauncher == null || (SelectedLauncher as TabControlWidget).Widgets == null)
            {
                _Log.Info("DeviceViewModel :: WriteAllWidgetItems : View Model object is null.");
                return;
            }

            List<IWidget> widgetTree = (SelectedLauncher as TabControlWidget).Widgets;

            StringBuilder errorMsg = null;
            if (IsInvalidHotItemsExist(widgetTree, out errorMsg))
            {
                string invalidItems = errorMsg.ToString();
                ShowInvalidItems(invalidItems);
            }

            foreach (IWidget widget in widgetTree)
            {
                if (widget != null && widget.IsDirty)
                {
                    WriteWidget(widget);
                }
            }
        }

        /// <summary>
        /// Wraps the active widget in a one-element list so the invalid-item check can be reused,
        /// then writes only that widget. WriteWidget itself skips the widget when it is not dirty.
        /// </summary>
        public void WriteActiveWidgetItems()
        {
            if (SelectedLauncher == null)
            {
                _Log.Error("DeviceViewModel :: WriteActiveWidgetItems : ViewModel Or ViewModel.SelectedLauncher is Null.");
                return;
            }
            List<IWidget> singleWidget = new List<IWidget>();

            IWidget activeWidget = (SelectedLauncher as TabControlWidget).ActiveWidget;
            singleWidget.Add(activeWidget);

            if (activeWidget != null)
            {
                StringBuilder errorMsg = null;
                if (IsInvalidHotItemsExist(singleWidget, out errorMsg))
                {
                    string invalidItems = errorMsg.ToString();
                    ShowInvalidItems(invalidItems);
                }
                WriteWidget(activeWidget);
            }
        }

        /// <summary>
        /// Shows the localized mask-mismatch text, a blank line and the list built by
        /// IsInvalidHotItemsExist under the localized application title, then recomputes the Apply
        /// flags. Without a device or resource provider nothing is shown.
        /// </summary>
        private void ShowInvalidItems(string invalidItems)
        {
            string characterInvalidMsg = "res_CharacterDoesNotMatchInputMask";

            if (_Device != null && _Device.ResourceProvider != null)
                characterInvalidMsg = _Device.ResourceProvider.GetString("res_CharacterDoesNotMatchInputMask");

            if (_Device == null || _Device.ResourceProvider == null)
                return;

            string title = _Device.ResourceProvider.GetString("res_ApplicationTitle");
            _Device.ShowMessageBox(string.Format("{0} \n\n {1}", characterInvalidMsg, invalidItems), title, MessageButtons.OK, MessageType.Exclamation, uDPI.Common.MessageBoxResult.Cancel);
            SetActionAreaStatus();
        }

        /// <summary>
        /// Starts an asynchronous write of the widget's hot items at very high priority and handles
        /// the response in a callback. A widget that is not a Widget, is not dirty or has no
        /// controller is left alone.
        /// </summary>
        private void WriteWidget(IWidget widget)
        {
            Widget dtmWidget = widget as Widget;
            if (dtmWidget == null || !dtmWidget.IsDirty)
                return;

            if (dtmWidget.Controller != null)
            {
                if (dtmWidget == null || dtmWidget.Controller == null)
                {
                    _Log.Error("DeviceViewModel::WriteWidget: dtmWidget Or dtmWidget.Controller is Null.");
                    return;
                }

                // The callback runs when the write completes, which can be after the view was
                // closed. It captures dtmWidget, widget and the tab control they sit in, so it
                // must not assume SelectedLauncher or SelectedMenu still hold what they held when
                // the write started.
                TabControlWidget tabLauncher = SelectedLauncher as TabControlWidget;
                dtmWidget.Controller.WriteHotItemsAsync(Priorities.VeryHigh, writeResponse =>
                {
                    // Even if call back function comes when the device view is closed, all trace information will be lost. 
                    // Therefore run the call back function only if the device view is open.
                    if (_IsDisposed == true)
                        return;

                    if (writeResponse == null || dtmWidget == null || dtmWidget.WidgetDefinition == null)
                    {
                        return;
                    }
                    // Writing mainte_on_off from the mainte_main_menu widget while the menu named
                    // device_root_menu_VO is stored switches the tabs again to match the new
                    // maintenance mode.
                    if (writeResponse.Find(writtenItem => writtenItem.Name.Equals("mainte_on_off")) != null && dtmWidget != null && dtmWidget.WidgetDefinition.Name == "mainte_main_menu" && SelectedMenu.Name == "device_root_menu_VO")
                    {
                        SetTabEnable(dtmWidget);
                    }
                    if (dtmWidget.Controller != null)
                    {
                        // Hot items are cleared from the write response before the invalid-data
                        // flags are examined.
                        dtmWidget.Controller.ClearHotItems(writeResponse);

                        if (dtmWidget.Controller.BindableItemCollection != null)
                        {
                            foreach (var item in dtmWidget.Controller.BindableItemCollection)
                            {
                                // Update the invalid-data flag of items that the controls could not process, like for the masked textboxes.
                                if (item != null && item.IsInvalidData == true)
                                {
                                    WriteResult result = writeResponse.Find(writtenItem => writtenItem.Name.Equals(item.Name));
                                    if (result != null )
                                    {
                                        // The flag is cleared only when the written item's
                                        // symbolic id is the string 24; any other result keeps the
                                        // item marked invalid. Invalid items absent from the
                                        // response are not changed.
                                        if (result.DiagnosticInfo.SymbolicId == "24")
                                            item.IsInvalidData = false;
                                        else
                                         item.IsInvalidData = true;
                                    }
                                }
                            }
                        }
                    }

                    // The Apply flags are recomputed in both outcomes. Only when the controller's
                    // handler returns false is this widget's tab hot style also cleared, using the
                    // tab control captured when the write started.
                    if (dtmWidget.Controller.HandleErrorWarningMessages(writeResponse) == false)
                    {
                        tabLauncher.ClearTabItemHotStyle(widget);
                        SetActionAreaStatus();
                        return;
                    }
                    SetActionAreaStatus();
                });
            }
        }

        /// <summary>
        /// Sets tab enablement from the value of mainte_on_off, matching tabs by header text. Alarm
        /// Test, Settings and Calibration are first disabled. A value of 0 then enables only Alarm
        /// Test, and any other integer enables only Settings and Calibration; for example, 1 leaves
        /// Alarm Test off and the other two on.
        /// </summary>
        private void SetTabEnable(IWidget dtmWidget)
        {
            if (dtmWidget.Controller != null)
            {
                bool isMainModeEnabled = false;
                var dataItem = dtmWidget.Controller.GetOrCreateBindableDataItem("mainte_on_off");
                if (dataItem == null)
                {
                    _Log.Error("DeviceViewModel :: SetTabEnable:: dataItem is null ");
                    return;
                }
                int mainMode = -1;

                foreach (TabItem item in (SelectedLauncher as TabControl).Items)
                {
                    if (item.Header.Equals("Alarm Test") || item.Header.Equals("Settings") || item.Header.Equals("Calibration"))
                    {
                        item.IsEnabled = false;
                    }
                }

                // With no cached value, the item is read online at very high priority and the tabs
                // are set in the callback. Until then, and on any read or parse failure, the three
                // tabs stay disabled.
                if (dataItem.Value == null)
                {
                    if (dtmWidget.Controller == null)
                    {
                        _Log.Error("DeviceViewModel :: SetTabEnable: dtm.value is null");
                        return;
                    }
                    dtmWidget.Controller.ReadAsync(new OperationContext() { OperationMode = OperationMode.Online, Priority = Priorities.VeryHigh }, new DpiList<ReadSpecifier> { new ReadSpecifier("mainte_on_off") }, readResponse =>
                    {

                        if (readResponse == null)
                        {
                            _Log.Error("DeviceViewModel :: SetTabEnable: readResponse is null");
                            return;
                        }
                        ReadResult readResult = readResponse.Find(R => R.Name.Equals("mainte_on_off"));
                        if (readResult == null || readResult.GetValue() == null || readResult.IsStatusBad())
                        {
                            _Log.Error("DeviceViewModel :: SetTabEnable: readResponse,readResponse get value and readresponseIsStatusBad is null");
                            return;
                        }
                        // The value is parsed from its string form, so any non-integer text ends
                        // the handler with the three tabs still disabled.
                        bool isParsed = Int32.TryParse(readResult.GetValue().ToString(), out mainMode);
                        if (!isParsed)
                        {
                            _Log.Error(string.Format("DeviceViewModel :: SetTabEnable: Try parse for the main mode is failed, Non of the parameters will be  written to device.", readResult.GetValue().ToString()));
                            return;
                        }
                        isMainModeEnabled = mainMode == 0 ? false : true;
                        foreach (TabItem item in (SelectedLauncher as TabControl).Items)
                        {
                            if (item.Header.Equals("Alarm Test"))
                            {
                                item.IsEnabled = !isMainModeEnabled;
                            }
                            if (item.Header.Equals("Settings") || item.Header.Equals("Calibration"))
                            {
                                item.IsEnabled = isMainModeEnabled;
                            }
                        }
                    });
                    return;
                }
                else
                {
                    // A cached value that is not an integer string also leaves the three tabs
                    // disabled.
                    bool isParsed = Int32.TryParse(dataItem.Value.ToString(), out mainMode);
                    if (!isParsed)
                    {
                        _Log.Error(string.Format("DeviceViewModel :: SetTabEnable: Try parse for the main mode is failed, Non of the parameters will be  written to device.", dataItem.Value.ToString()));
                        return;
                    }
                }

                isMainModeEnabled = mainMode == 0 ? false : true;
                foreach (TabItem item in (SelectedLauncher as TabControl).Items)
                {
                    if (item.Header.Equals("Alarm Test"))
                    {
                        item.IsEnabled = !isMainModeEnabled;
                    }
                    if (item.Header.Equals("Settings") || item.Header.Equals("Calibration"))
                    {
                        item.IsEnabled = isMainModeEnabled;
                    }
                }
            }
        }

        /// <summary>
        /// Collects every DataItem flagged IsInvalidData in the widgets' bindable collections and
        /// returns true when at least one exists. errorMsg is always a new builder, left empty when
        /// the list is null or nothing is invalid. Each entry is one line made of the localized
        /// parameter word and the item's localized label, or its name when it has no definition;
        /// two invalid items give two lines. The foreach casts each entry to Widget.
        /// </summary>
        private bool IsInvalidHotItemsExist(List<IWidget> widgets, out StringBuilder errorMsg)
        {
            bool isInvalidItemExist = false;
            errorMsg = new StringBuilder();
            
            if (widgets == null)
                return isInvalidItemExist;

            foreach (Widget widget in widgets)
            {
                if (widget != null && widget.Controller != null && widget.Controller.BindableItemCollection != null)
                {
                    List<IDataItem> errorItems = widget.Controller.BindableItemCollection.Where(D => D is DataItem && (D as DataItem).IsInvalidData == true).ToList();
                    if (errorItems != null)
                    {
                        foreach (DataItem item in errorItems)
                        {
                            if (item != null)
                            {
                                string param = "res_Parameter";
                                string itemLabel = item.Definition == null ? item.Name : item.Definition.Label;
                                if (_Device != null && _Device.ResourceProvider != null)
                                {
                                    param = _Device.ResourceProvider.GetString(param);
                                    itemLabel = _Device.ResourceProvider.GetString(itemLabel);
                                }
                                errorMsg.Append(string.Format("{0} : {1} \n", param, itemLabel));
                                if (!isInvalidItemExist)
                                    isInvalidItemExist = true;
                            }
                        }
                    }
                }
            }
            return isInvalidItemExist;
        }

        /// <summary>
        /// The disposed flag is set before anything else, even when disposing is false, so write
        /// callbacks arriving later return early. The unsubscriptions use new delegate instances,
        /// which still remove the handlers because delegates compare equal by target and method.
        /// The current launcher's handlers are removed, the cached tab map is disposed, and
        /// references to the device, logger, package and provider are dropped last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _IsDisposed = true;

            if (disposing)
            {
                //If the device and frame elements are not null then unregister all frame events
                if (_Device != null && _Device.FrameUi != null)
                {
                    _Device.FrameUi.ShowPopup -= new ShowPopupDelegate(ShowOverlay);
                    _Device.FrameUi.ShowMethod -= new ShowMethodDelegate(ShowMethodOverlay);
                }

                //If the device and ResourceProvider element is not null then unregister Languagechange event
                if (_Device != null && _Device.ResourceProvider != null)
                {
                    _Device.ResourceProvider.LanguageChanged -= new LanguageChangedDelegate(OnLanguageChanged);
                }

                //unregistered all events and assign it to null
                if (_Overlay != null)
                {
                    _Overlay.CloseOverlayClicked -= new CloseOverlayEventHandler(OnOverlayClosed);
                    _Overlay = null;
                }
                if (_MethodOverlay != null)
                {
                    _MethodOverlay.CloseMethodOverlayClicked -= new CloseMethodOverlayEventHandler(OnCloseMethodOverlayClicked);
                    _MethodOverlay = null;
                }
                if (SelectedLauncher != null)
                {
                    (SelectedLauncher as TabControlWidget).SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(OnSelectionChanged);
                    (SelectedLauncher as TabControlWidget).WidgetHotStateChanged -= new WidgetHotStateChangeDelegate(OnWidgetHotStateChanged);
                }
                if (_SelectedMenu != null)
                {
                    _SelectedMenu.Dispose();
                    _SelectedMenu = null;
                }
                if (_WidgetStack != null)
                {
                    _WidgetStack.Clear();
                    _WidgetStack = null;
                }
                if (_MenuList != null)
                {
                    _MenuList.Dispose();
                    _MenuList = null;
                }
                if (_WidgetSetLauncherMap != null)
                {
                    _WidgetSetLauncherMap.Dispose();
                    _WidgetSetLauncherMap = null;
                }
                // The header launcher created in LoadHeaderSection is disposed together with the
                // view.
                IWidgetLauncher widgetLauncher = HeaderContent as IWidgetLauncher;
                if (widgetLauncher != null)
                {
                    widgetLauncher.Dispose();
                    widgetLauncher = null;
                    HeaderContent = null;
                }
                 _Device = null;
                _Log = null;
                _Package = null;
                _ResourceProvider = null;           
            }
            base.Dispose(disposing);
        }
    }
}
