using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Lets the user pick one of the given items. OK is enabled only while an item is selected.
    /// </summary>
    public partial class SelectionWindow : Window
    {
        public SelectionWindow(IEnumerable items)
        {
            InitializeComponent();

            foreach (object item in items)
            {
                itemsListBox.Items.Add(item);
            }

            okButton.IsEnabled = false;
            itemsListBox.SelectionChanged += OnSelectionChanged;
            okButton.Click += OnOkButtonClick;
        }

        /// <summary>
        /// The chosen item as text; "" when nothing is selected.
        /// </summary>
        public string SelectedItem
        {
            get
            {
                return itemsListBox.SelectedItem?.ToString() ?? "";
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs eventArguments)
        {
            okButton.IsEnabled = itemsListBox.SelectedItem != null;
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            DialogResult = true;
        }
    }
}
