/*
 * Lets the user choose which product template is used for each profile kind, such as round pipe,
 * HEA or IPN. On opening, the window builds one row per kind by looking up that kind's template id
 * in the list of known templates, then hands the rows to the view model for the grid. When a key
 * is released in a grid cell, the id in that row is written to the matching field of the database
 * settings and an edit flag is set. When the cell later loses keyboard focus, the flag triggers a
 * rebuild of the rows and is then cleared.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;
using DraleRix;
using System.Globalization;
using CysaDex;

namespace ValteRo
{
    public partial class WPartDetection : System.Windows.Window
    {
        /// <summary>
        /// View model set as the window's data context; it receives the row list built by
        /// UpdateProductEntries.
        /// </summary>
        private ViewModelLogic _MainVM;
        /// <summary>
        /// Set by a key release in a grid cell and cleared after the rebuild on focus loss, so rows
        /// are rebuilt once per edit rather than on every focus change.
        /// </summary>
        private bool bDataGridCellEdited;

        public WPartDetection()
        {
            bDataGridCellEdited = false;
            InitializeComponent();

            ViewModelLocator d = new ViewModelLocator();
            this.DataContext = d.ViewModelLogicSettings;
            // The as-cast leaves _MainVM null if the data context is some other type, and in that
            // case UpdateProductEntries adds no rows.
            _MainVM = this.DataContext as ViewModelLogic;

            //retrieve database info
            UpdateProductEntries();
        }

        /// <summary>
        /// Builds the whole row list from scratch on each call, one row per profile kind in the
        /// fixed order below, and passes it to the view model in a single call.
        /// </summary>
        private void UpdateProductEntries()
        {
            if (_MainVM != null)
            {
                List<UnfoldFileFormat.DetectedProductEntry> lDetectedProductEntries = new List<UnfoldFileFormat.DetectedProductEntry>();
                // The known template list is read once here and scanned again by each AddEntry
                // call.
                List<DraleRix.ProductTemplateEntry> lProductTemplateEntries = DraleRix.GetInfos.ProductTemplateEntries;

                //round pipe
                AddEntry(ZalnoBex.LocalizationResources.WPartDetection_RoundPipe,       DraleRix.PRODUCT_NAME.TUBE_ROND,        ref lDetectedProductEntries, lProductTemplateEntries);
                AddEntry(ZalnoBex.LocalizationResources.WPartDetection_SquarePipe,      DraleRix.PRODUCT_NAME.TUBE_CARRE,       ref lDetectedProductEntries, lProductTemplateEntries);
                AddEntry(ZalnoBex.LocalizationResources.WPartDetection_RectangularPipe, DraleRix.PRODUCT_NAME.TUBE_RECTANGULAIRE,  ref lDetectedProductEntries, lProductTemplateEntries);
                AddEntry(ZalnoBex.LocalizationResources.WPartDetection_UPNBeam,         DraleRix.PRODUCT_NAME.FER_UPN,      ref lDetectedProductEntries, lProductTemplateEntries);
                AddEntry(ZalnoBex.LocalizationResources.WPartDetection_UAPBeam,         DraleRix.PRODUCT_NAME.FER_UAP,       ref lDetectedProductEntries, lProductTemplateEntries);
                AddEntry(ZalnoBex.LocalizationResources.WPartDetection_EqualLegAngle,   DraleRix.PRODUCT_NAME.CORNIERE_AILES_EGALES,   ref lDetectedProductEntries, lProductTemplateEntries);
                AddEntry(ZalnoBex.LocalizationResources.WPartDetection_UnequalLegAngle, DraleRix.PRODUCT_NAME.CORNIERE_AILES_INEGALES, ref lDetectedProductEntries, lProductTemplateEntries);
                AddEntry(ZalnoBex.LocalizationResources.WPartDetection_Round,           DraleRix.PRODUCT_NAME.ROND,         ref lDetectedProductEntries, lProductTemplateEntries);
                AddEntry(ZalnoBex.LocalizationResources.WPartDetection_HEA,             DraleRix.PRODUCT_NAME.HEA,       ref lDetectedProductEntries, lProductTemplateEntries);
                AddEntry(ZalnoBex.LocalizationResources.WPartDetection_HEB,             DraleRix.PRODUCT_NAME.HEB,       ref lDetectedProductEntries, lProductTemplateEntries);
                AddEntry(ZalnoBex.LocalizationResources.WPartDetection_IPE,             DraleRix.PRODUCT_NAME.IPE,       ref lDetectedProductEntries, lProductTemplateEntries);
                AddEntry(ZalnoBex.LocalizationResources.WPartDetection_IPN,             DraleRix.PRODUCT_NAME.IPN,       ref lDetectedProductEntries, lProductTemplateEntries);
                AddEntry(ZalnoBex.LocalizationResources.WPartDetection_SquareBar,       DraleRix.PRODUCT_NAME.CARRE,        ref lDetectedProductEntries, lProductTemplateEntries);
                AddEntry(ZalnoBex.LocalizationResources.WPartDetection_EqualTeeProfile, DraleRix.PRODUCT_NAME.FER_TE_AILES_EGALES,       ref lDetectedProductEntries, lProductTemplateEntries);


                // The list is handed over only after all fourteen rows have been added, so the
                // view model receives the complete set at once.
                _MainVM._currentUC_DetectedProductEntriesChanged(lDetectedProductEntries);
            }
        }


        /// <summary>
        /// Looks up the template id for eProduct, then scans the templates for the first one with
        /// that id. A match gives a row showing its designation. With no match, the kind still gets
        /// a row, with the designation "not found" and the looked-up id. For example, if the id for
        /// HEA is 12 and a template with IdProductTemplate 12 exists, the row shows that template's
        /// designation and the id text "12".
        /// </summary>
        private void AddEntry(string sProductName, DraleRix.PRODUCT_NAME eProduct, ref List<UnfoldFileFormat.DetectedProductEntry> lDetectedProductEntries, List<DraleRix.ProductTemplateEntry> lProductTemplateEntries)
        {
            int iIDProductTemplate = DraleRix.GetInfos.GetIDProductTemplate(eProduct);
            bool bEntryFound = false;
            foreach (var item in lProductTemplateEntries)
            {
                if (item.IdProductTemplate == iIDProductTemplate)
                {
                    lDetectedProductEntries.Add(new UnfoldFileFormat.DetectedProductEntry(eProduct, sProductName,
                    item.Designation, item.IdProductTemplate.ToString()));
                    bEntryFound = true;

                    // Stops at the first match, so later templates sharing the same id are ignored
                    // and the kind never gets two rows.
                    break;
                }
            }
            if (!bEntryFound)
            {
                //no template found, use existing value
                lDetectedProductEntries.Add(new UnfoldFileFormat.DetectedProductEntry(eProduct, sProductName, "not found", iIDProductTemplate.ToString()));
            }

        }


        /// <summary>
        /// Only closes the window; ids were already written to the settings on each key release in
        /// the grid.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void DGDatabaseConfiguration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }


        private void DGDatabaseConfiguration_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void DataGridCell_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void DataGridCell_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }


        /// <summary>
        /// Runs after every key release in a cell, so the settings follow the id text as it is
        /// typed. The sender and its DataContext are both checked by type name before the casts, so
        /// keys in other elements or rows of other types are ignored.
        /// </summary>
        private void DataGridCell_KeyUp(object sender, KeyEventArgs e)
        {
            if (sender != null && sender.GetType().Name == "DataGridCell")
            {
                DataGridCell dgcCell = sender as DataGridCell;
                if (dgcCell.DataContext != null && dgcCell.DataContext.GetType().Name == "DetectedProductEntry")
                {
                    UnfoldFileFormat.DetectedProductEntry d = dgcCell.DataContext as UnfoldFileFormat.DetectedProductEntry;
                    int iIDProductTemplate;

                    // Text that isn't a whole number leaves iIDProductTemplate at 0, and 0 is then
                    // stored. For example, "12" stores 12 but "12a" stores 0.
                    int.TryParse(d.IDProduct_Template, NumberStyles.Integer, CultureInfo.InvariantCulture, out iIDProductTemplate);

                    // Each profile kind writes its own field of the database settings; a kind not
                    // matched by any branch changes no setting but still sets the edit flag below.
                    if (d.EProduct == DraleRix.PRODUCT_NAME.TUBE_ROND)
                    {
                        UnfoldSettings.SettingsDatabase.IdRoundPipe = iIDProductTemplate;
                    }
                    else if (d.EProduct == PRODUCT_NAME.TUBE_CARRE)
                    {
                        UnfoldSettings.SettingsDatabase.IdSquarePipe = iIDProductTemplate;
                    }
                    else if (d.EProduct == PRODUCT_NAME.TUBE_RECTANGULAIRE)
                    {
                        UnfoldSettings.SettingsDatabase.IdRectangularPipe = iIDProductTemplate;
                    }
                    else if (d.EProduct == PRODUCT_NAME.FER_UPN)
                    {
                        UnfoldSettings.SettingsDatabase.IdUPN = iIDProductTemplate;
                    }
                    else if (d.EProduct == PRODUCT_NAME.FER_UAP)
                    {
                        UnfoldSettings.SettingsDatabase.IdUAP = iIDProductTemplate;
                    }
                    else if (d.EProduct == PRODUCT_NAME.CORNIERE_AILES_EGALES)
                    {
                        UnfoldSettings.SettingsDatabase.IdEqualLegAngle = iIDProductTemplate;
                    }
                    else if (d.EProduct == PRODUCT_NAME.CORNIERE_AILES_INEGALES)
                    {
                        UnfoldSettings.SettingsDatabase.IdUnequalLegAngle = iIDProductTemplate;
                    }
                    else if (d.EProduct == PRODUCT_NAME.FER_TE_AILES_EGALES)
                    {
                        UnfoldSettings.SettingsDatabase.IdTeeEqualLeg = iIDProductTemplate;
                    }
                    else if (d.EProduct == PRODUCT_NAME.ROND)
                    {
                        UnfoldSettings.SettingsDatabase.IdRound = iIDProductTemplate;
                    }
                    else if (d.EProduct == PRODUCT_NAME.CARRE)
                    {
                        UnfoldSettings.SettingsDatabase.IdSquareBar = iIDProductTemplate;
                    }
                    else if (d.EProduct == PRODUCT_NAME.HEA)
                    {
                        UnfoldSettings.SettingsDatabase.IdHEA = iIDProductTemplate;
                    }
                    else if (d.EProduct == PRODUCT_NAME.HEB)
                    {
                        UnfoldSettings.SettingsDatabase.IdHEB = iIDProductTemplate;
                    }
                    else if (d.EProduct == PRODUCT_NAME.IPE)
                    {
                        UnfoldSettings.SettingsDatabase.IdIPE = iIDProductTemplate;
                    }
                    else if (d.EProduct == PRODUCT_NAME.IPN)
                    {
                        UnfoldSettings.SettingsDatabase.IdIPN = iIDProductTemplate;
                    }

                    // Marks the grid as changed so that the next loss of keyboard focus rebuilds
                    // the rows.
                    bDataGridCellEdited = true;
                }
            }
        }


        /// <summary>
        /// Rebuilds all rows only when an edit was made, then clears the flag, so a run of key
        /// releases in one cell leads to a single rebuild.
        /// </summary>
        private void DataGridCell_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (bDataGridCellEdited)
            {
                UpdateProductEntries();

                bDataGridCellEdited = false; 
            }


        }
    }
}
