/*
 * Lets the user pick or type a link label for a link block's string property, offering suggestions
 * from the link label manager for the block's signal type. The constructor fills the combo box and
 * picks a starting entry. Focusing the combo box clears an undefined placeholder. OK checks a
 * changed label with the manager before writing it to the property view and closing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Elrivia.OptiToolsStudio.Resources.StringResources;
using Elrivia.OptiToolsStudio;

namespace Elrivia.Plc
{
  /// <summary>
  /// Interaction logic for LinkBlockLabelEditDialog.xaml
  /// </summary>
  public partial class LinkBlockLabelEditDialog : Window
  {
    private readonly BlockType blockType;
    private readonly SignalType signalType;
    private readonly LinkLabelManager linkManager;
    /// <summary>
    /// True while the combo box shows the italic undefined placeholder. It is set only when there
    /// is no current value and no suggestion, and it is cleared the first time the combo box gets
    /// focus.
    /// </summary>
    private bool initiallyUndefined;
    private readonly StringPropertyView propertyView;


    /// <summary>
    /// Initializes a new instance of the <see cref="LinkBlockLabelEditDialog" /> class.
    /// </summary>
    public LinkBlockLabelEditDialog(StringPropertyView propertyView, BlockType blockType, SignalType signalType, LinkLabelManager linkManager)
    {
      this.propertyView = propertyView;
      this.blockType = blockType;
      this.signalType = signalType;
      this.linkManager = linkManager;
      InitializeComponent();

      // Add suggested link labels.
      List<string> comboboxItems = ((blockType == BlockType.LinkFrom) ?
        linkManager.GetSuggestedLinkFromLabels(signalType) : linkManager.GetSuggestedLinkToLabels(signalType)).ToList();
      
      try
      {
        comboboxItems.Sort();
      }
      catch {}

      // Suggestions are LinkFrom labels for a LinkFrom block and LinkTo labels for any other block
      // type.
      foreach (string comboboxItem in comboboxItems)
      {
        labelComboBox.Items.Add(comboboxItem);
      }
      
      // Select the suggested link label or the first available label.
      if (propertyView.Value != "")
      {
        // An existing label comes first. Without one, the first suggestion is selected, and only
        // when there is neither is the placeholder shown.
        labelComboBox.Text = propertyView.Value;
      }
      else if (labelComboBox.Items.Count > 0)
      {
        labelComboBox.SelectedIndex = 0;
      }
      else
      {
        labelComboBox.Text = Strings.plcUndefinedOption;
        labelComboBox.FontStyle = FontStyles.Italic;
        initiallyUndefined = true;
      }

      okButton.Click += OnOkButtonClick;
      labelComboBox.GotFocus += OnLabelComboBoxGotFocus;
    }

    /// <summary>
    /// Called when link name combobox got focus.
    /// </summary>
    private void OnLabelComboBoxGotFocus(object sender, RoutedEventArgs eventArguments)
    {
      if (initiallyUndefined == false) return;

      initiallyUndefined = false;
      labelComboBox.Text = "";
      labelComboBox.FontStyle = FontStyles.Normal;
    }
    
    /// <summary>
    /// Called when OK button was clicked.
    /// </summary>
    private void OnOkButtonClick(object sender, RoutedEventArgs eventArguments)
    {
      // The placeholder was never cleared, so the combo box never got focus. The dialog closes as
      // accepted and the property keeps its value.
      if (initiallyUndefined == true)
      {
        DialogResult = true;
        Close();
        return;
      }

      // Checks run only for a changed label. A rejected label shows an error, puts the stored
      // value back in the combo box and keeps the dialog open. Any block type other than LinkFrom
      // is checked as a LinkTo label.
      if (propertyView.Value != labelComboBox.Text)
      {
        if (blockType == BlockType.LinkFrom)
        {
          if (!linkManager.IsLinkFromLabelValid(labelComboBox.Text, signalType))
          {
            MainWindow.ShowErrorMessage(Strings.plcInvalidLinkLabel, Strings.plcInvalidLinkHeader);
            labelComboBox.Text = propertyView.Value;
            return;
          }
        }
        else if (!linkManager.IsLinkToLabelValid(labelComboBox.Text, signalType))
        {
          MainWindow.ShowErrorMessage(Strings.plcInvalidLinkLabel, Strings.plcInvalidLinkHeader);
          labelComboBox.Text = propertyView.Value;
          return;
        }

        propertyView.Value = labelComboBox.Text;
      }

      DialogResult = true;
      Close();
    }
  }
}
