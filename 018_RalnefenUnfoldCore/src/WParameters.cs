/*
 * Builds a two-tab modal dialog from the shared SettingsManager._settings object and writes back
 * into that same object. The constructor copies each stored value into its box, lays out both
 * pages through NewPage, and links the material list to FillTones so that the tone list follows
 * the chosen material. On OK, OK_Click reads every box through ReadValue (the quick measure boxes
 * as integers) and gathers the names of refused values. Only when none is refused are all values
 * assigned and WriteSettings called, and then the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using UnfoldSettings;
using ZalnoBex;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Parameters window of UCFDesign.SettingsButton: page 8 the design parameters (sheet
    /// thickness, material and tone from the materials list, inner radius, bend type and K-factor,
    /// corner adjustment, overlap, notch), page 9 the custom quick measure (the iCota_ lines).
    /// OK stores them through SettingsManager.WriteSettings; a refused value gets its stored value
    /// back in its box, the window says so and stays open.
    /// </summary>
    internal class WParameters : Form
    {
        private readonly TabControl _tabs = new TabControl() { Dock = DockStyle.Fill };
        private readonly TextBox _txtEp = new TextBox() { Name = "TxtEp" };
        /// <summary>
        /// The material and tone entries are added as objects and shown by the named property, so
        /// SelectedItem gives back a MaterialEntry or MaterialToneEntry that OK_Click can read.
        /// </summary>
        private readonly ComboBox _cmbMaterial = new ComboBox() { Name = "CmbMaterial", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "MaterialName" };
        private readonly ComboBox _cmbTone = new ComboBox() { Name = "CmbTone", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "MaterialToneName" };
        private readonly TextBox _txtRadius = new TextBox() { Name = "TxtRadius" };
        private readonly ComboBox _cmbBendType = new ComboBox() { Name = "CmbBendType", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox _txtKFactor = new TextBox() { Name = "TxtKFactor" };
        private readonly CheckBox _chkCornerAdjustment = new CheckBox() { Name = "ChkCornerAdjustment" };
        private readonly TextBox _txtCornerRadius = new TextBox() { Name = "TxtCornerRadius" };
        private readonly TextBox _txtOverlap = new TextBox() { Name = "TxtOverlap" };
        private readonly TextBox _txtNotchWidth = new TextBox() { Name = "TxtNotchWidth" };
        private readonly TextBox _txtNotchDepth = new TextBox() { Name = "TxtNotchDepth" };
        /// <summary>
        /// The four boxes are created in the constructor, in the same order as _sCotaLabels and the
        /// iCota_startFace, iCota_endFace0, iCota_endFace1 and iCota_endFace2 fields.
        /// </summary>
        private readonly TextBox[] _txtCota = new TextBox[4];
        private static readonly string[] _sCotaLabels = { "Start face", "End face 0", "End face 1", "End face 2" };
        /// <summary>
        /// Shows the names of the refused values after a failed OK.
        /// </summary>
        private readonly Label _lblMessage = new Label() { Name = "LblMessage", Dock = DockStyle.Bottom, AutoSize = true };

        /// <summary>
        /// iPage 9 opens on the quick measure tab; any other value opens on the design parameters
        /// tab.
        /// </summary>
        public WParameters(int iPage)
        {
            Settings settings = SettingsManager._settings;
            Text = LocalizationResources.Settings;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Width = 380;
            Height = 420;

            _cmbMaterial.Items.AddRange(SettingsManager.GetMaterialSettings().ToArray());
            // The handler is attached before the stored material is selected, so that selection
            // fills the tones at once. Each later change of material refills them and tries the
            // tone name then held in settings, else the first tone.
            _cmbMaterial.SelectedIndexChanged += (sender, e) => FillTones(settings.sMaterialTone);
            _cmbMaterial.SelectedItem = SettingsManager.GetMaterialEntry(settings.iMaterialType);
            // Bend type 0 or 1; -1 (none chosen) selects neither.
            _cmbBendType.Items.AddRange(new object[] { "0", "1" });
            // For example, a stored typpli of 2 selects nothing, and OK then keeps 2.
            _cmbBendType.SelectedIndex = settings.typpli == 0 || settings.typpli == 1 ? settings.typpli : -1;
            _txtEp.Text = StringProcess.GetString(settings.Ep);
            _txtRadius.Text = StringProcess.GetString(settings.dInteriorRadius);
            _txtKFactor.Text = StringProcess.GetString(settings.KFactor);
            _chkCornerAdjustment.Text = LocalizationResources.SmoothCorner;
            _chkCornerAdjustment.Checked = settings.bCornerAdjustment;
            _txtCornerRadius.Text = StringProcess.GetString(settings.dCornerAdjustmentRadius);
            _txtOverlap.Text = StringProcess.GetString(settings.overlap);
            _txtNotchWidth.Text = StringProcess.GetString(settings.dNotchWidth);
            _txtNotchDepth.Text = StringProcess.GetString(settings.dNotchDepth);
            // The arguments after the title alternate label text and control. The checkbox gets an
            // empty label because it carries its own text.
            _tabs.TabPages.Add(NewPage(LocalizationResources.Settings,
                LocalizationResources.FileInfo_Thickness, _txtEp,
                LocalizationResources.MaterialType, _cmbMaterial,
                "Tone", _cmbTone,
                LocalizationResources.Radius, _txtRadius,
                "Bend type", _cmbBendType,
                "K-factor", _txtKFactor,
                "", _chkCornerAdjustment,
                "Corner radius", _txtCornerRadius,
                "Overlap", _txtOverlap,
                "Notch width", _txtNotchWidth,
                "Notch depth", _txtNotchDepth));

            // Same order as _sCotaLabels, so box i shows the field named by label i.
            int[] iCota = { settings.iCota_startFace, settings.iCota_endFace0, settings.iCota_endFace1, settings.iCota_endFace2 };
            for (int i = 0; i < _txtCota.Length; i++)
                _txtCota[i] = new TextBox() { Name = "TxtCota" + i, Text = iCota[i].ToString(CultureInfo.InvariantCulture) };
            _tabs.TabPages.Add(NewPage(LocalizationResources.TBCotaCustom,
                _sCotaLabels[0], _txtCota[0], _sCotaLabels[1], _txtCota[1], _sCotaLabels[2], _txtCota[2], _sCotaLabels[3], _txtCota[3]));
            // The value is a tab index, so 9 maps to 1, the second page added.
            _tabs.SelectedIndex = iPage == 9 ? 1 : 0;

            Button btnOK = new Button() { Name = "BtnOK", Text = LocalizationResources.OK };
            // Cancel closes through its DialogResult. OK has none, so the dialog stays open until
            // OK_Click sets DialogResult.OK.
            Button btnCancel = new Button() { Name = "BtnCancel", Text = LocalizationResources.Cancel, DialogResult = DialogResult.Cancel };
            btnOK.Click += OK_Click;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOK });

            // WinForms docks the control added last first. The buttons therefore take the bottom
            // edge, the message sits above them, and the tabs fill what is left.
            Controls.Add(_tabs);
            Controls.Add(_lblMessage);
            Controls.Add(buttons);
        }

        /// <summary>
        /// A page of labelled rows: its title, then label and control pairs.
        /// </summary>
        private static TabPage NewPage(string sTitle, params object[] rows)
        {
            // With two columns, each label goes to the left cell and its control to the right cell
            // of the next row.
            TableLayoutPanel table = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            // rows must hold an even count of items, strings at even positions and Controls at odd
            // ones, or the casts and rows[i + 1] throw.
            for (int i = 0; i < rows.Length; i += 2)
            {
                table.Controls.Add(new Label() { Text = (string)rows[i], AutoSize = true, Anchor = AnchorStyles.Left });
                table.Controls.Add((Control)rows[i + 1]);
            }
            TabPage page = new TabPage(sTitle);
            page.Controls.Add(table);
            return page;
        }

        private void FillTones(string sTone)
        {
            // The list is cleared first so that tones of the previous material never remain.
            _cmbTone.Items.Clear();
            MaterialEntry material = _cmbMaterial.SelectedItem as MaterialEntry;
            // With no material or no tone list, the tone box stays empty and OK keeps the stored
            // tone.
            if (material == null || material.MaterialTones == null)
                return;
            _cmbTone.Items.AddRange(material.MaterialTones.ToArray());
            // If the stored tone name is not among the new material's tones, the first tone is
            // selected; an empty tone list selects nothing.
            _cmbTone.SelectedItem = material.MaterialTones.FirstOrDefault(x => x._sMaterialToneName == sTone) ?? material.MaterialTones.FirstOrDefault();
        }

        /// <summary>
        /// The value of a box, read as StringProcess does (comma or dot). A value that is no
        /// number, or with bAboveZero not above 0, is refused: the box shows dStored again and its
        /// label is added to lRefused.
        /// </summary>
        private static double ReadValue(TextBox box, double dStored, bool bAboveZero, string sLabel, List<string> lRefused)
        {
            // Commas become dots before an invariant parse. For example, "2,5" gives 2.5. With
            // bAboveZero, "0" and "-1" are refused; without it, "-1" is kept. "1,000.5" becomes
            // "1.000.5" and is refused.
            double dValue;
            if (double.TryParse(box.Text.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue) && (!bAboveZero || dValue > 0))
                return dValue;
            // The box is reset so the user sees the value that stays.
            box.Text = StringProcess.GetString(dStored);
            lRefused.Add(sLabel);
            return dStored;
        }

        private void OK_Click(object sender, EventArgs e)
        {
            Settings settings = SettingsManager._settings;
            List<string> lRefused = new List<string>();
            // Thickness and inner radius must be above 0. K-factor, overlap and the notch sizes
            // take any number, negatives included.
            double dEp = ReadValue(_txtEp, settings.Ep, true, LocalizationResources.FileInfo_Thickness, lRefused);
            double dRadius = ReadValue(_txtRadius, settings.dInteriorRadius, true, LocalizationResources.Radius, lRefused);
            double dKFactor = ReadValue(_txtKFactor, settings.KFactor, false, "K-factor", lRefused);
            // The corner radius must be above 0 only while corner adjustment is checked;
            // unchecked, 0 or a negative value is kept.
            double dCornerRadius = ReadValue(_txtCornerRadius, settings.dCornerAdjustmentRadius, _chkCornerAdjustment.Checked, "Corner radius", lRefused);
            double dOverlap = ReadValue(_txtOverlap, settings.overlap, false, "Overlap", lRefused);
            double dNotchWidth = ReadValue(_txtNotchWidth, settings.dNotchWidth, false, "Notch width", lRefused);
            double dNotchDepth = ReadValue(_txtNotchDepth, settings.dNotchDepth, false, "Notch depth", lRefused);
            int[] iStoredCota = { settings.iCota_startFace, settings.iCota_endFace0, settings.iCota_endFace1, settings.iCota_endFace2 };
            int[] iCota = new int[_txtCota.Length];
            for (int i = 0; i < _txtCota.Length; i++)
            {
                // Integers only, so "2.0" or "2,5" is refused.
                if (!int.TryParse(_txtCota[i].Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out iCota[i]))
                {
                    iCota[i] = iStoredCota[i];
                    _txtCota[i].Text = iCota[i].ToString(CultureInfo.InvariantCulture);
                    lRefused.Add(_sCotaLabels[i]);
                }
            }
            // One refused value blocks the whole write, including valid ones. The valid boxes keep
            // their typed text, and the dialog stays open because DialogResult is not set.
            if (lRefused.Count > 0)
            {
                _lblMessage.Text = LocalizationResources.Error + ": " + string.Join(", ", lRefused) + " (the stored value is kept)";
                return;
            }

            // Setting Ep resets the inner radius (given just below) and the minimal border: only
            // a new thickness does that.
            if (dEp != settings.Ep)
                settings.Ep = dEp;
            settings.dInteriorRadius = dRadius;
            MaterialEntry material = _cmbMaterial.SelectedItem as MaterialEntry;
            // With no material selected, the stored material and tone stay. The tone is stored
            // only when one is selected.
            if (material != null)
            {
                // The constructor selects the material again through
                // GetMaterialEntry(iMaterialType), so this field decides which entry shows next
                // time.
                settings.iMaterialType = material._iMaterialBase;
                settings.sMaterialType = material.MaterialName;
                MaterialToneEntry tone = _cmbTone.SelectedItem as MaterialToneEntry;
                if (tone != null)
                    settings.sMaterialTone = tone._sMaterialToneName;
            }
            // Nothing selected (index -1) keeps the stored bend type.
            if (_cmbBendType.SelectedIndex >= 0)
                settings.typpli = _cmbBendType.SelectedIndex;
            settings.KFactor = dKFactor;
            settings.bCornerAdjustment = _chkCornerAdjustment.Checked;
            settings.dCornerAdjustmentRadius = dCornerRadius;
            settings.overlap = dOverlap;
            settings.dNotchWidth = dNotchWidth;
            settings.dNotchDepth = dNotchDepth;
            settings.iCota_startFace = iCota[0];
            settings.iCota_endFace0 = iCota[1];
            settings.iCota_endFace1 = iCota[2];
            settings.iCota_endFace2 = iCota[3];
            SettingsManager.WriteSettings(settings, true);
            // Setting DialogResult on a modal form closes it.
            DialogResult = DialogResult.OK;
        }
    }
}
