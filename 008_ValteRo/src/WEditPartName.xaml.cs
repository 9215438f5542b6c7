/*
 * Renames detected parts in bulk. A mask such as "{FILENAME}_{D3}" is turned into a format string
 * whose {0} takes a running number padded by the D directive, and the preview shows it for number
 * 1; a second action replaces text inside every alias. Both actions walk the ordered part lists of
 * the UCObjectSelection and switch on the detection auto-save settings first. The mask and replace
 * texts are read from SettingsManager when the window opens and written back when it closes.
 */
using UnfoldFileFormat;
using UnfoldSettings;

namespace ValteRo
{
    public partial class WEditPartName
    {
        private UCObjectSelection _ucos;

        public WEditPartName(UCObjectSelection ucos)
        {
            this.InitializeComponent();

            this.TbMask.Text = SettingsManager.EditPartNameAssemblyMask;
            this.TbHelp.Visibility = System.Windows.Visibility.Collapsed;
            this.TbHelp.Text = ZalnoBex.LocalizationResources.WeditPartName_HelpAssembly;
            this.TbReplace.Text = SettingsManager.EditPartNameReplace;
            this.TbWith.Text = SettingsManager.EditPartNameWith;
            this._ucos = ucos;
        }

        private void TbMask_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            string sResult;
            string sIntegerFormat;

            // Check mask and compute result format
            bool bRes = this.CheckMask(this.TbMask.Text, out sResult, out sIntegerFormat);

            if (bRes)
            {
                int i = 1;
                // The preview formats the plain integer 1, not the D-padded text used when
                // renaming.
                this.TbResultRename.Text = string.Format(sResult, i);
            }
            else
            {
                this.TbResultRename.Text = ZalnoBex.LocalizationResources.WeditPartName_InvalidMaskFormat;
            }
        }

        private bool CheckMask(string sMask, out string sResult, out string sIntegerFormat)
        {
            // Returns true only if the mask holds a D1 to D8 directive and the rewritten string
            // formats without error. Example: "{FILENAME}_{D2}" for a file named gear becomes
            // "gear_{0}", so part 3 gets "gear_03".
            sResult = sMask;
            

            // Remove directives "{D1}" , "{D2}" and replace by "0"
            sIntegerFormat = null;
            System.Collections.Generic.List<string> lData = StringProcess.GetFormatData(sResult);
            foreach (string s in lData)
            {
                if (s == "D1" || s == "D2" || s == "D3" || s == "D4" || s == "D5" || s == "D6" || s == "D7" || s == "D8")
                {
                    // If several D directives occur, the last one found sets the number format;
                    // every occurrence of the directive text is replaced by 0.
                    sIntegerFormat = s;
                    sResult = sResult.Replace(s, "0");
                }
                else if (s == "FILENAME")
                {
                    sResult = sResult.Replace("{FILENAME}", ViewportManager._viewportImport3D_FileName.GetFilenameWithoutDirectoryAndExtension());
                }
            }

            // Check that the integer format is right
            if (sIntegerFormat != null)
            {
                try
                {
                    // Trial format: leftover braces that are not a valid placeholder, such as an
                    // unknown directive, throw FormatException and make the mask invalid.
                    string.Format(sResult, 1.ToString(sIntegerFormat));
                }
                catch (System.FormatException)
                {
                    sIntegerFormat = null;
                }
            }
            
            return (sIntegerFormat != null);
        }

        private void BtnProcessRenameAssembly_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string sIntegerFormat;
            string sResult;

            // Check mask and compute result format
            this.CheckMask(this.TbMask.Text, out sResult, out sIntegerFormat);

            // Without a valid directive, or without a selection control, nothing is renamed.
            if (sIntegerFormat != null && this._ucos != null)
            {
                // Enable auto-saving of qlu informations
                this.EnableQLUReadWrite();

                // Update each part labels
                int i = 1;
                System.Collections.Generic.List<System.Collections.Generic.List<PartDetectionTreeItem>> parts = this._ucos.GetOrderedListOfParts();
                foreach (System.Collections.Generic.List<PartDetectionTreeItem> category in parts)
                {
                    foreach (PartDetectionTreeItem part in category)
                    {
                        part.AliasName = string.Format(sResult, i.ToString(sIntegerFormat));
                        ++i;
                    }
                }
            }
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Stores the texts for the next time the window opens, whether or not an action ran.
            SettingsManager.EditPartNameAssemblyMask = this.TbMask.Text;
            SettingsManager.EditPartNameReplace = this.TbReplace.Text;
            SettingsManager.EditPartNameWith = this.TbWith.Text;
        }

        private void BtnHelpAssembly_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.TbHelp.Visibility == System.Windows.Visibility.Visible)
            {
                this.TbHelp.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.TbHelp.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void BtnProcessReplaceCharacters_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // An empty search text is rejected, since string.Replace throws on an empty old value;
            // an empty replacement deletes each occurrence.
            if (!string.IsNullOrEmpty(this.TbReplace.Text) && this.TbWith.Text != null)
            {
                // Enable auto-saving of qlu informations
                this.EnableQLUReadWrite();

                string sReplace = this.TbReplace.Text;
                string sWith = this.TbWith.Text;

                System.Collections.Generic.List<System.Collections.Generic.List<PartDetectionTreeItem>> parts = this._ucos.GetOrderedListOfParts();
                foreach (System.Collections.Generic.List<PartDetectionTreeItem> category in parts)
                {
                    foreach (PartDetectionTreeItem part in category)
                    {
                        part.AliasName = part.AliasName.Replace(sReplace, sWith);
                    }
                }
            }
        }

        private void EnableQLUReadWrite()
        {
            // Turns both auto settings on before aliases change; settings already on are left
            // untouched.
            if (!SettingsManager.UseAutoSaveForDetection)
            {
                SettingsManager.UseAutoSaveForDetection = true;
            }

            if (!SettingsManager.UseAutoQLUReading)
            {
                SettingsManager.UseAutoQLUReading = true;
            }
        }
    }
}
