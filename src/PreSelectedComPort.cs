/*
 * Shows a dialog for choosing between an RS232 and an Ethernet connection, loads its fields from
 * ElladorProfile and writes them back when OK is clicked. The PreSelectedComPort helpers later
 * read the same profile keys to build a ComPorts.ComPort. Those keys are COMMS_TYPE, RS232_PORT,
 * MAX_BAUD, IP1 to IP4, PORT_NUMBER and MAX_BYTES_PER_RECORD, and they are the only link between
 * the dialog and the helpers. Index 0 of CommsType means RS232 and index 1 means Ethernet, both
 * here and in the stored value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PreSelectedComPorts
{
    /// <summary>
    /// When a user needs to select a ComPort, this is the method by which ComPortForm will display a popup window with
    /// available comms ports.
    /// </summary>
    public class ComPortForm : Form
    {        
        private Button OKButton;
        private Button CancelButton;
        private ComboBox SelectComms;
        private ComboBox CommsType;
        private Label IPLabel;
        private Label PortLabel;
        private NumericUpDown IP1;
        private NumericUpDown IP2;
        private NumericUpDown IP3;
        private NumericUpDown IP4;
        private NumericUpDown PortNumber;
        private IContainer components = null;
        public ComboBox BaudLimit;
        private Label MaxBaudLabel;
        private NumericUpDown RecordCapacity;
        private Label label1;

        public ComPortForm()
        {
            InitializeComponent();
            CommsType.Items.Add("RS232");
            CommsType.Items.Add("Ethernet");
            // The profile is fetched before any value is read from it.
            ZenraZo.ElladorProfile.GetProfile();
            // SelectedIndex starts at -1, so setting it here raises SelectedIndexChanged, which
            // fills and shows the controls for the stored type. A stored value other than 0 or 1
            // makes this setter throw.
            CommsType.SelectedIndex = ZenraZo.ElladorProfile.GetElladorProfileInt("COMMS_TYPE", 0);
            // RecordCapacity only accepts 4 to 32, so a stored value outside that range throws
            // here.
            RecordCapacity.Value = ZenraZo.ElladorProfile.GetElladorProfileInt("MAX_BYTES_PER_RECORD", 32);
        }
        /// <summary>
        /// Toggles which controls are visible for the chosen type and reloads their values from the
        /// profile each time. Any unsaved edits are therefore replaced when the user switches type.
        /// </summary>
        private void CommsType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CommsType.SelectedIndex == 0)
            {
                IPLabel.Hide();
                IP1.Hide();
                IP2.Hide();
                IP3.Hide();
                IP4.Hide();
                PortLabel.Hide();
                PortNumber.Hide();
                SelectComms.Show();
                BaudLimit.Show();
                MaxBaudLabel.Show();
                SelectComms.Items.Clear();
                SelectComms.Items.Add("Any");
                string[] AllPorts=ComPorts.ComPort.GetAllPortNames();
                // A stored 0 yields "COM0", which leaves the selection on "Any" unless a port of
                // that name is listed.
                int PreSelectedPortNumber=ZenraZo.ElladorProfile.GetElladorProfileInt("RS232_PORT",0);
                string PreSelectedPort=string.Format("COM{0}",PreSelectedPortNumber);
                int PreSelectedPortIndex=0;
                // For example, with ports "COM1" and "COM3" and RS232_PORT 3, the match is at X=1,
                // so index 2 is selected.
                for (int X=0;X<AllPorts.Length;X++)
                {
                    SelectComms.Items.Add(AllPorts[X]);
                    if (AllPorts[X]==PreSelectedPort) PreSelectedPortIndex=X+1;  // SelectComms[0]==Any, so the port found at [0] is in [1] here.
                }
                SelectComms.SelectedIndex = PreSelectedPortIndex;                
                SelectComms.Invalidate();
                // Setting Text rather than SelectedIndex lets a stored baud rate that is not in
                // the list still show.
                BaudLimit.Text=ZenraZo.ElladorProfile.GetElladorProfileInt("MAX_BAUD",9600).ToString();
                BaudLimit.Invalidate();
            }
            else
            {
                SelectComms.Hide();
                BaudLimit.Hide();
                MaxBaudLabel.Hide();
                IPLabel.Show();
                // Values are loaded before the controls are shown. Any stored value above 255
                // throws.
                IP1.Value=ZenraZo.ElladorProfile.GetElladorProfileInt("IP1",192);
                IP2.Value=ZenraZo.ElladorProfile.GetElladorProfileInt("IP2",168);
                IP3.Value=ZenraZo.ElladorProfile.GetElladorProfileInt("IP3",31);
                IP4.Value=ZenraZo.ElladorProfile.GetElladorProfileInt("IP4",1);
                IP1.Show();
                IP2.Show();
                IP3.Show();
                IP4.Show();
                PortLabel.Show();
                PortNumber.Value=ZenraZo.ElladorProfile.GetElladorProfileInt("PORT_NUMBER",10001);
                PortNumber.Show();
            }
        }
        /// <summary>
        /// Cancel has no click handler, so closing through it writes nothing. Every value is stored
        /// as the control's text.
        /// </summary>
        private void OKButton_Click(object sender, EventArgs e)
        {
            ZenraZo.ElladorProfile.WriteZenraZotring("MAX_BYTES_PER_RECORD",RecordCapacity.Text);
            ZenraZo.ElladorProfile.WriteZenraZotring("COMMS_TYPE",CommsType.SelectedIndex.ToString());
            if (CommsType.SelectedIndex==0)
            {
                string PortCode;
                if (SelectComms.SelectedIndex==0)  // "Any" port is selected, which returns 0
                {
                    PortCode="0";                    
                }
                else PortCode=SelectComms.Text.Substring(3);  // Chop off the COM part and save just the number
                ZenraZo.ElladorProfile.WriteZenraZotring("RS232_PORT",PortCode);
                // BaudLimit can hold typed text, so the stored value is whatever the user entered.
                ZenraZo.ElladorProfile.WriteZenraZotring("MAX_BAUD",BaudLimit.Text);
            }
            else
            {
                ZenraZo.ElladorProfile.WriteZenraZotring("IP1",IP1.Text);
                ZenraZo.ElladorProfile.WriteZenraZotring("IP2",IP2.Text);
                ZenraZo.ElladorProfile.WriteZenraZotring("IP3",IP3.Text);
                ZenraZo.ElladorProfile.WriteZenraZotring("IP4",IP4.Text);
                ZenraZo.ElladorProfile.WriteZenraZotring("PORT_NUMBER",PortNumber.Text);
            }
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only when disposing, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            OKButton = new System.Windows.Forms.Button();
            CancelButton = new System.Windows.Forms.Button();
            SelectComms = new System.Windows.Forms.ComboBox();
            CommsType = new System.Windows.Forms.ComboBox();
            IPLabel = new System.Windows.Forms.Label();
            PortLabel = new System.Windows.Forms.Label();
            IP1 = new System.Windows.Forms.NumericUpDown();
            IP2 = new System.Windows.Forms.NumericUpDown();
            IP3 = new System.Windows.Forms.NumericUpDown();
            IP4 = new System.Windows.Forms.NumericUpDown();
            PortNumber = new System.Windows.Forms.NumericUpDown();
            BaudLimit = new System.Windows.Forms.ComboBox();
            MaxBaudLabel = new System.Windows.Forms.Label();
            RecordCapacity = new System.Windows.Forms.NumericUpDown();
            label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(IP1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(IP2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(IP3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(IP4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(PortNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(RecordCapacity)).BeginInit();
            this.SuspendLayout();
            // 
            // OKButton
            // 
            OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            OKButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            OKButton.Location = new System.Drawing.Point(31, 232);
            OKButton.Name = "OKButton";
            OKButton.Size = new System.Drawing.Size(108, 24);
            OKButton.TabIndex = 1;
            OKButton.Text = "OK";
            OKButton.UseVisualStyleBackColor = true;
            OKButton.Click += new System.EventHandler(OKButton_Click);
            // 
            // CancelButton
            // 
            CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            CancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            CancelButton.Location = new System.Drawing.Point(207, 232);
            CancelButton.Name = "CancelButton";
            CancelButton.Size = new System.Drawing.Size(108, 24);
            CancelButton.TabIndex = 2;
            CancelButton.Text = "CANCEL";
            CancelButton.UseVisualStyleBackColor = true;
            // 
            // SelectComms
            // 
            SelectComms.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            SelectComms.FormattingEnabled = true;
            SelectComms.Location = new System.Drawing.Point(97, 51);
            SelectComms.MaxDropDownItems = 20;
            SelectComms.Name = "SelectComms";
            SelectComms.Size = new System.Drawing.Size(166, 21);
            SelectComms.TabIndex = 3;
            // 
            // CommsType
            // 
            CommsType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            CommsType.FormattingEnabled = true;
            CommsType.Location = new System.Drawing.Point(97, 12);
            CommsType.MaxDropDownItems = 20;
            CommsType.Name = "CommsType";
            CommsType.Size = new System.Drawing.Size(166, 21);
            CommsType.TabIndex = 4;
            CommsType.SelectedIndexChanged += new System.EventHandler(CommsType_SelectedIndexChanged);
            // 
            // IPLabel
            // 
            IPLabel.AutoSize = true;
            IPLabel.Location = new System.Drawing.Point(21, 119);
            IPLabel.Name = "IPLabel";
            IPLabel.Size = new System.Drawing.Size(20, 17);
            IPLabel.TabIndex = 6;
            IPLabel.Text = "IP";
            // 
            // PortLabel
            // 
            PortLabel.AutoSize = true;
            PortLabel.Location = new System.Drawing.Point(21, 145);
            PortLabel.Name = "PortLabel";
            PortLabel.Size = new System.Drawing.Size(34, 17);
            PortLabel.TabIndex = 7;
            PortLabel.Text = "Port";
            // 
            // IP1
            // 
            IP1.Location = new System.Drawing.Point(83, 119);
            IP1.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            IP1.Name = "IP1";
            IP1.Size = new System.Drawing.Size(56, 22);
            IP1.TabIndex = 8;
            IP1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            IP1.Value = new decimal(new int[] { 192, 0, 0, 0 });
            // 
            // IP2
            // 
            IP2.Location = new System.Drawing.Point(145, 119);
            IP2.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            IP2.Name = "IP2";
            IP2.Size = new System.Drawing.Size(56, 22);
            IP2.TabIndex = 9;
            IP2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            IP2.Value = new decimal(new int[] { 168, 0, 0, 0 });
            // 
            // IP3
            // 
            IP3.Location = new System.Drawing.Point(207, 119);
            IP3.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            IP3.Name = "IP3";
            IP3.Size = new System.Drawing.Size(56, 22);
            IP3.TabIndex = 10;
            IP3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            IP3.Value = new decimal(new int[] { 100, 0, 0, 0 });
            // 
            // IP4
            // 
            IP4.Location = new System.Drawing.Point(269, 119);
            IP4.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            IP4.Name = "IP4";
            IP4.Size = new System.Drawing.Size(56, 22);
            IP4.TabIndex = 11;
            IP4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            IP4.Value = new decimal(new int[] { 100, 0, 0, 0 });
            // 
            // PortNumber
            // 
            PortNumber.Location = new System.Drawing.Point(83, 147);
            PortNumber.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            PortNumber.Name = "PortNumber";
            PortNumber.Size = new System.Drawing.Size(106, 22);
            PortNumber.TabIndex = 12;
            PortNumber.Value = new decimal(new int[] { 10001, 0, 0, 0 });
            // 
            // BaudLimit
            // 
            BaudLimit.FormattingEnabled = true;
            BaudLimit.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200" });
            BaudLimit.Location = new System.Drawing.Point(97, 119);
            BaudLimit.Name = "BaudLimit";
            BaudLimit.Size = new System.Drawing.Size(166, 24);
            BaudLimit.TabIndex = 13;
            // 
            // MaxBaudLabel
            // 
            MaxBaudLabel.AutoSize = true;
            MaxBaudLabel.Location = new System.Drawing.Point(21, 124);
            MaxBaudLabel.Name = "MaxBaudLabel";
            MaxBaudLabel.Size = new System.Drawing.Size(73, 17);
            MaxBaudLabel.TabIndex = 14;
            MaxBaudLabel.Text = "Max baud:";
            // 
            // RecordCapacity
            // 
            RecordCapacity.Location = new System.Drawing.Point(269, 187);
            RecordCapacity.Maximum = new decimal(new int[] { 32, 0, 0, 0 });
            RecordCapacity.Minimum = new decimal(new int[] { 4, 0, 0, 0 });
            RecordCapacity.Name = "RecordCapacity";
            RecordCapacity.Size = new System.Drawing.Size(56, 22);
            RecordCapacity.TabIndex = 15;
            RecordCapacity.Value = new decimal(new int[] { 4, 0, 0, 0 });
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(80, 189);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(131, 17);
            label1.TabIndex = 16;
            label1.Text = "Max bytes in record";
            // 
            // ComPortForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(361, 292);
            this.Controls.Add(label1);
            this.Controls.Add(RecordCapacity);
            this.Controls.Add(MaxBaudLabel);
            this.Controls.Add(BaudLimit);
            this.Controls.Add(PortNumber);
            this.Controls.Add(IP4);
            this.Controls.Add(IP3);
            this.Controls.Add(IP2);
            this.Controls.Add(IP1);
            this.Controls.Add(PortLabel);
            this.Controls.Add(IPLabel);
            this.Controls.Add(CommsType);
            this.Controls.Add(SelectComms);
            this.Controls.Add(CancelButton);
            this.Controls.Add(OKButton);
            this.Name = "ComPortForm";
            this.Text = "ComPorts";
            ((System.ComponentModel.ISupportInitialize)(IP1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(IP2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(IP3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(IP4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(PortNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(RecordCapacity)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion        
    }

    /// <summary>
    /// Rebuilds a connection from the values ComPortForm saved, without showing the form.
    /// </summary>
    public class PreSelectedComPort
    {
        public static ComPorts.ComPort ElladorDeviceComPort(MeltaNor.ElladorDeviceType deviceCode)
        {
            // Any stored type other than 0 takes the Ethernet path.
            if (ZenraZo.ElladorProfile.GetElladorProfileInt("COMMS_TYPE",0)==0)
            {
                // 0 is stored when "Any" was chosen and is also the default when nothing is
                // stored.
                int RS232PortNumber=ZenraZo.ElladorProfile.GetElladorProfileInt("RS232_PORT",0);
                return new ComPorts.ComPort(deviceCode,RS232PortNumber);
            }
            else
            {
                string IPAddress=ZenraZo.ElladorProfile.GetElladorProfileInt("IP1",0).ToString()
                    +"."+ZenraZo.ElladorProfile.GetElladorProfileInt("IP2",0).ToString()
                    +"."+ZenraZo.ElladorProfile.GetElladorProfileInt("IP3",0).ToString()
                    +"."+ZenraZo.ElladorProfile.GetElladorProfileInt("IP4",0).ToString();
                int EthernetPortNumber=ZenraZo.ElladorProfile.GetElladorProfileInt("PORT_NUMBER",0);
                return new ComPorts.ComPort(deviceCode,IPAddress,EthernetPortNumber);
            }
        }
        /// <summary>
        /// Same as ElladorDeviceComPort with DEVICE_NONE as the device type.
        /// </summary>
        public static ComPorts.ComPort AnyElladorDeviceComPort()
        {                        
            return ElladorDeviceComPort(MeltaNor.ElladorDeviceType.DEVICE_NONE);
        }
    }    
}
