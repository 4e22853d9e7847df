namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
  using System.Windows;

  /// <summary>
  /// Interaction logic for ReleaseNotesPopUp.xaml.cs
  /// </summary>
  public partial class ReleaseNotesPopUp : Window
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ReleaseNotesPopUp"/> class.
    /// </summary>
    /// <param name="notes">The notes.</param>
    public ReleaseNotesPopUp(string notes)
    {
      this.InitializeComponent();
      try
      {
        // Notes are rendered as an HTML document, not shown as plain text.
        this.ReleaseNotesWebBrowser.NavigateToString(notes);
        // Handling this event and clearing ContextMenu keep WPF from offering a context menu over
        // the notes.
        this.ReleaseNotesWebBrowser.ContextMenuOpening +=
          this.ReleaseNotesWebBrowser_ContextMenuOpening;
        this.ReleaseNotesWebBrowser.ContextMenu = null;
      }
      catch
      {
        // Any failure while loading or wiring the browser closes the pop-up instead of letting the
        // exception leave the constructor.
        this.Close();
      }
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Handles the ContextMenuOpening event of the ReleaseNotesWebBrowser control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.Controls.ContextMenuEventArgs"/> instance containing the event data.</param>
    private void ReleaseNotesWebBrowser_ContextMenuOpening(object sender,
      System.Windows.Controls.ContextMenuEventArgs e)
    {
      e.Handled = true;
    }

    #endregion Methods
  }
}
