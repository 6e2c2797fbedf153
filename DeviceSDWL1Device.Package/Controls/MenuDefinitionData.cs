using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace DeviceSDWL1Device.Controls
{
    /// <summary>
    /// A node of the navigation tree built from the menu group definition: its name, localized
    /// label, icon and children. IsLauncher is bound to the tree item's selection.
    /// </summary>
    public class MenuDefinitionData : INotifyPropertyChanged, IDisposable
    {
        #region Private Data Members

        private bool _IsLauncher = false;

        #endregion Private Data Members

        #region Constructor

        public MenuDefinitionData()
        {
            Children = new List<MenuDefinitionData>();
        }

        #endregion Constructor

        #region Properties

        public string Name { get; set; }
        public string Label { get; set; }
        public List<MenuDefinitionData> Children { get; set; }
        public ImageSource ImageSource { get; set; }
        public bool IsFirstInGroup { get; set; }
        public bool IsMenuItem { get; set; }

        /// <summary>
        /// True while this node is the selected (launched) one.
        /// </summary>
        public bool IsLauncher
        {
            get { return _IsLauncher; }
            set
            {
                _IsLauncher = value;
                OnPropertyChanged("IsLauncher");
            }
        }

        #endregion Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged == null)
            {
                return;
            }
            PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #endregion Events

        #region Dispose Functions

        public void Dispose()
        {
            if (Children != null)
            {
                Children.ForEach((MenuDefinitionData child) => { child.Dispose(); });
                Children.Clear();
            }
            ImageSource = null;
            PropertyChanged = null;
        }

        #endregion Dispose Functions
    }
}
