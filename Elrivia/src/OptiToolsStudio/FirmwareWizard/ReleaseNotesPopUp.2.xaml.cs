/*
 * Shows release notes, passed in as a string, in a pop-up window's web browser control with its
 * context menu suppressed; if any setup step throws, the window closes itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Elrivia.OptiToolsStudio.FirmwareWizard
{
    //  ************************************************************************
    /// <summary>
    /// Interaction logic for ReleaseNotesPopUp.xaml
    /// </summary>
    public partial class ReleaseNotesPopUp : Window
    {
        //  ************************************************************************
        ///<summary>
        /// Constructor
        ///</summary>
        public ReleaseNotesPopUp(string notes)
        {
            InitializeComponent();

            try
            {
                // The notes string is rendered directly as HTML content, not loaded from a file or
                // address.
                ReleaseNotesWebBrowser.NavigateToString(notes);
                ReleaseNotesWebBrowser.ContextMenuOpening += ReleaseNotesWebBrowser_ContextMenuOpening;
                ReleaseNotesWebBrowser.ContextMenu = null;
            }
            catch (Exception)
            {
                Close();
            }
        }

        //  ************************************************************************

        private void ReleaseNotesWebBrowser_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the event handled stops the context menu from opening, alongside the null
            // ContextMenu set in the constructor.
            e.Handled = true;
        }
    }
}
