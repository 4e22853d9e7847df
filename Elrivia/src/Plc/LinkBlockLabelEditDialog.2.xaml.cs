/*
 * Runs a modal dialog for choosing a link block's label. An editable combo box is filled with
 * labels the LinkLabelManager suggests for the block direction (LinkFrom, otherwise LinkTo) and
 * the signal type. It preselects the current value, else the first suggestion, else an italic
 * placeholder. On OK, a changed label is validated for the same direction and signal type. An
 * invalid label reverts the text and keeps the dialog open; a valid one is written to
 * propertyView.Value before the dialog closes with a true result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Elrivia.Plc {
    /// <summary>
    /// Interaction logic for LinkBlockLabelEditDialog.xaml
    /// </summary>
    public partial class LinkBlockLabelEditDialog: Window {

        private readonly BlockType blockType;
        /// <summary>
        /// True only while the placeholder text is showing. It is cleared on the combo box's first
        /// focus.
        /// </summary>
        private bool initiallyUndefined; 
        private readonly LinkLabelManager linkManager;
        private readonly StringPropertyView propertyView;
        private readonly SignalType signalType;

        public LinkBlockLabelEditDialog( StringPropertyView propertyView, BlockType blockType, SignalType signalType, LinkLabelManager linkManager ) {
            this.propertyView = propertyView;
            this.blockType = blockType;
            this.signalType = signalType;
            this.linkManager = linkManager;
            InitializeComponent();
            // ToList gives a list that Sort can reorder in place.
            var suggestedLabels = ( blockType == BlockType.LinkFrom  ?  linkManager.GetSuggestedLinkFromLabels( signalType )  :  linkManager.GetSuggestedLinkToLabels( signalType ) ).ToList();
            try {
                // Any exception from Sort is ignored, and the suggestions then stay in the order
                // the manager returned them.
                suggestedLabels.Sort();
            } catch {
            }
            foreach ( var label in suggestedLabels ) {
                labelComboBox.Items.Add( label );
            }
            // An empty Value means no label is set. For example, with Value "" and suggestions "B"
            // and "A", sorting gives "A", "B" and index 0 selects "A".
            if ( propertyView.Value != "" ) {
                labelComboBox.Text = propertyView.Value;
            } else if ( labelComboBox.Items.Count > 0 ) {
                labelComboBox.SelectedIndex = 0;
            } else {
                labelComboBox.Text = Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcUndefinedOption;
                labelComboBox.FontStyle = FontStyles.Italic;
                initiallyUndefined = true;
            }
            okButton.Click += OnOkButtonClick;
            labelComboBox.GotFocus += OnLabelComboBoxGotFocus;
        }

        private void OnLabelComboBoxGotFocus( object sender, RoutedEventArgs eventArguments ) {
            if ( !initiallyUndefined ) {
                return;
            }
            initiallyUndefined = false;
            // The placeholder text is cleared so it can never be committed as a label.
            labelComboBox.Text = "";
            labelComboBox.FontStyle = FontStyles.Normal;
        }

        private void OnOkButtonClick( object sender, RoutedEventArgs eventArguments ) {
            // If the combo box was never focused, the placeholder is still showing. The dialog
            // then closes with true and writes nothing.
            if ( initiallyUndefined ) {
                DialogResult = true;
                Close();
                return;
            }
            // Unchanged text skips validation. A first suggestion preselected over an empty Value
            // differs from "", so it is validated and stored.
            if ( propertyView.Value != labelComboBox.Text ) {
                if ( blockType == BlockType.LinkFrom ) {
                    if ( !linkManager.IsLinkFromLabelValid( labelComboBox.Text, signalType ) ) {
                        Elrivia.OptiToolsStudio.MainWindow.ShowErrorMessage( Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcInvalidLinkLabel, Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcInvalidLinkHeader, null );
                        // The text is restored to the stored value, and returning here keeps the
                        // dialog open.
                        labelComboBox.Text = propertyView.Value;
                        return;
                    }
                } else {
                    if ( !linkManager.IsLinkToLabelValid( labelComboBox.Text, signalType ) ) {
                        Elrivia.OptiToolsStudio.MainWindow.ShowErrorMessage( Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcInvalidLinkLabel, Elrivia.OptiToolsStudio.Resources.StringResources.Strings.plcInvalidLinkHeader, null );
                        labelComboBox.Text = propertyView.Value;
                        return;
                    }
                }
                propertyView.Value = labelComboBox.Text;
            }
            DialogResult = true;
            Close();
        }

    }
}
