/*
 * Shows one firmware file as a card with a checkbox. The constructor fills the header and labels
 * once from the file, since CurrentFile cannot be replaced. Checkbox changes update the checked
 * flag and raise DeviceClick or DeviceUnchecked. Clearing IsSelected unchecks the box, which then
 * fires DeviceUnchecked when the box was checked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
/// <summary>
/// Interaction logic for EnetFileDisplay.xaml
/// </summary>
///

namespace Elrivia.OptiToolsStudio
{
    public partial class EnetFileDisplay : UserControl
    {
        private bool isChecked=false;
        private bool isSelected;

        public ENET.EnetFile CurrentFile { get; }

        /// <summary>
        /// The setter only stores the flag. It neither changes the checkbox nor raises any event.
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (!value.Equals(isChecked))
                {
                    this.isChecked = value;
                }
            }
        }

        /// <summary>
        /// Only a change to false touches the checkbox. Setting true just records the flag.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value == isSelected)
                    return;

                isSelected = value;
                if (!isSelected)
                {
                    fileCheckBox.IsChecked = false;
                }
            }
        }

        public EnetFileDisplay(ENET.EnetFile file)
        {
            InitializeComponent();

            CurrentFile = file;
            // The header shows only the file name, without its directory.
            mainGroup.Header = System.IO.Path.GetFileName(file.filename);

            // HW version
            hwVersion_TextBlock.Visibility = Visibility.Visible; // Always show HW version now.
            // HW_Version is appended as it is, after a literal "0x", with no padding applied.
            hwVersion_TextBlock.Content = "HW: 0x" + file.Details.HW_Version;

            // - application
            appVersion_TextBlock.Content = String.Format("V{0,3:f2} R{1,3:d3} S{2,4:d4}",
                (file.APP_Version / 100f), file.APP_Revision, file.SVN);

            // - protocol type
            Protocol_TextBlock.Content = file.Details.type;

            // Cards always start unchecked and unselected. Handlers are attached afterwards, so
            // this initial state raises no events.
            fileCheckBox.IsChecked = false;
            isSelected = false;
            fileCheckBox.Checked += DeviceCheckBoxChecked;
            fileCheckBox.Unchecked += DeviceCheckBoxUnchecked;
        }

        public delegate void DeviceClickEventHandler(object sender, RoutedEventArgs args);
        public event DeviceClickEventHandler DeviceClick;
        public event DeviceClickEventHandler DeviceUnchecked;

        /// <summary>
        /// Keeps isChecked in step with the box before notifying listeners, with this control as
        /// sender.
        /// </summary>
        private void DeviceCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            isChecked = true;
            if (DeviceClick != null)
                DeviceClick(this, e);
        }

        private void DeviceCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            isChecked = false;
            if (DeviceUnchecked != null)
                DeviceUnchecked(this, e);
        }
    }
}
