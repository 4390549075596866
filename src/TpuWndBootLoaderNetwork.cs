/*
 * Shows and edits the boot server's LAN adapter settings on a screen. On activation it reads the
 * adapter method into one of three radio buttons. It reads the address, subnet mask and gateway
 * into three digit selectors, which hold each octet zero-padded to three digits. OK maps the
 * checked radio button back to a method and writes the method and the three addresses to the boot
 * server, each only when it differs from what the boot server reports, then keeps the outcome in
 * Hr. Two helpers convert between the padded screen form and the unpadded form sent to the boot
 * server.
 */
namespace DRAVEVIO.Robotics.Paint.TPU.Screens.BootLoader
{
    #region Using Directives

    using DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer;
    using DRAVEVIO.Robotics.Paint.Logging;
    using DRAVEVIO.Robotics.Paint.TPU.Controls;
    using System;
    using System.Drawing;
    using System.Text;
    using System.Text.RegularExpressions;

    #endregion

    public class TpuWndBootLoaderNetwork : TpuBootloaderBase
    {
        #region Constructor
        
        public TpuWndBootLoaderNetwork(DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer.Controller bootServer)
        {
            try
            {
                _bootServer = bootServer;
                 InitializeComponent();
                tpuSelectorIpAddress.ValidationEntries.Add(new ValidationRegularExpression(@"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b"));
                tpuSelectorSubnet.ValidationEntries.Add(new ValidationRegularExpression(@"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b"));
                tpuSelectorGateway.ValidationEntries.Add(new ValidationRegularExpression(@"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b"));
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Reloads the screen from the boot server each time it is shown, and resets Hr to S_OK
        /// first so a result from an earlier OK does not carry over. Each return code goes to
        /// TpuShowRobReturnCode, but reading continues whatever it is.
        /// </summary>
        protected override void TpuActivate()
        {
            try
            {
                base.TpuActivate();

                string ipAdress = string.Empty;
                string subnetMask = string.Empty;
                string gateway = string.Empty;

                uint hr;
                Hr = (uint)ReturnCode.S_OK;

                LANAdapterMethod lanAdapterMethod = new LANAdapterMethod();
                hr = _bootServer.GetLANAdapterIPMethod(ref lanAdapterMethod);
                TpuShowRobReturnCode(hr);

                // A method value outside these three cases checks no radio button here, so the
                // buttons keep whatever state they had.
                switch (lanAdapterMethod)
                {
            case LANAdapterMethod.BOOTSERVER_LAN_ADAPTER_DHCP:

                tpuRbDHCP.Checked = true;
                break;

            case LANAdapterMethod.BOOTSERVER_LAN_ADAPTER_FIXED_IP:

                tpuRbFixedIP.Checked = true;
                break;  

            case LANAdapterMethod.BOOTSERVER_LAN_ADAPTER_NO_IP_ADDRESS:

                tpuRbNoIpAddress.Checked = true;
                break;
           }
                hr = _bootServer.GetLANAdapterIPConfig(out ipAdress, out subnetMask, out gateway);
                TpuShowRobReturnCode(hr);

                // Empty fields get placeholder values, so the conversion below never receives an
                // empty string and the selectors always get four padded parts.
                if (String.IsNullOrEmpty(ipAdress))
                {
                    ipAdress = "000.000.000.000";
                }

                if (String.IsNullOrEmpty(subnetMask))
                {
                    subnetMask = "255.255.255.000";
                }

                if (String.IsNullOrEmpty(gateway))
                {
                    gateway = "000.000.000.000";
                }

                tpuSelectorIpAddress.Value = IpAdressShortToLong(ipAdress);
                tpuSelectorIpAddress.Invalidate();
                tpuSelectorSubnet.Value = IpAdressShortToLong(subnetMask);
                tpuSelectorSubnet.Invalidate();
                tpuSelectorGateway.Value = IpAdressShortToLong(gateway);
                tpuSelectorGateway.Invalidate();
            }

            catch (Exception ex)
            {
          Log.Exception(ex);
            }
        }
#endregion
#region Public Properties
        /// <summary>
        /// Result code of the last OK or Cancel: S_OK after activation and after Cancel, otherwise
        /// what SetIPConfig returned.
        /// </summary>
        public uint Hr { get; set; }
#endregion

#region Private methods

        /// <summary>
        /// Writes the screen settings to the boot server in two steps, method first and then
        /// addresses, and skips each write when the boot server already reports the same value, so
        /// an unchanged screen makes no writes.
        /// </summary>
        private uint SetIPConfig()
        {
            string ipAdress = string.Empty;
            string subnetMask = string.Empty;
            string gateway = string.Empty;

            uint hr;
            LANAdapterMethod lanAdapterMethod = new LANAdapterMethod();

            LANAdapterMethod tmpLanAdapterMethod = new LANAdapterMethod();

        try
        {

          // If no radio button is checked, lanAdapterMethod keeps the default enum value it was
          // created with above.
          if (tpuRbDHCP.Checked)
          {
            lanAdapterMethod = LANAdapterMethod.BOOTSERVER_LAN_ADAPTER_DHCP;
          }

          else if (tpuRbFixedIP.Checked)
          {
            lanAdapterMethod = LANAdapterMethod.BOOTSERVER_LAN_ADAPTER_FIXED_IP;
          }

          else if (tpuRbNoIpAddress.Checked)
          {
            lanAdapterMethod = LANAdapterMethod.BOOTSERVER_LAN_ADAPTER_NO_IP_ADDRESS;
          }

                // With no boot server, nothing is read or written and the current Hr is returned.
                if (_bootServer != null)
                {
                    try
                    {
                        // Reading the current method first lets an unchanged method skip the
                        // write; if this step throws, the exception is logged and the address step
                        // still runs.
                        hr = _bootServer.GetLANAdapterIPMethod(ref tmpLanAdapterMethod);
                        TpuShowRobReturnCode(hr);
                        if (!tmpLanAdapterMethod.Equals(lanAdapterMethod))
                        {
                            Hr = _bootServer.SetLANAdapterIPMethod(lanAdapterMethod);

                            Log.Msg(Log.Severity.TRACE_FUNCTION, this.GetType().ToString() + "::GetLANAdapterIPMethod, hr = " + Hr.ToString() + "lanadapteripmethod = " + lanAdapterMethod.ToString());

                        }

                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }

                    try
                    {
                        hr = _bootServer.GetLANAdapterIPConfig(out ipAdress, out subnetMask, out gateway);
                        TpuShowRobReturnCode(hr);
                        Log.Msg(Log.Severity.TRACE_FUNCTION, this.GetType().ToString() + "::GetLANAdapterIPConfig, hr = " + hr.ToString() + "value = " +  ipAdress + " " + subnetMask + " " + gateway);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }

                    if (!ipAdress.Equals(IpAdressLongToShort(tpuSelectorIpAddress.Value)) || !subnetMask.Equals(IpAdressLongToShort(tpuSelectorSubnet.Value)) || !gateway.Equals(IpAdressLongToShort(tpuSelectorGateway.Value)))
                    {
                        hr = _bootServer.SetLANAdapterIPConfig(IpAdressLongToShort(tpuSelectorIpAddress.Value), IpAdressLongToShort(tpuSelectorSubnet.Value), IpAdressLongToShort(tpuSelectorGateway.Value));
                        // A failed method write above is kept, so the config write cannot hide it.
                        if (Hr == (uint)ReturnCode.S_OK || Hr == (uint)ReturnCode.SYS_CTRL_S_OK)
                            Hr = hr;
                        Log.Msg(Log.Severity.TRACE_FUNCTION, this.GetType().ToString() + "::SetLANAdapterIPConfig, hr = " + hr.ToString() + "value = " + ipAdress + " ," + subnetMask  + " ," + gateway);
                    }
                }

                // Hr changes only when a write happened. Otherwise it still holds whatever it had
                // before, which is S_OK after TpuActivate.
                return Hr;
            }

            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            // Reached only when an exception escapes the inner handlers, and reports a failure in
            // that case.
            return (uint)ReturnCode.E_FAIL;
        }

#endregion

#region Event Handler

        /// <summary>
        /// Handles the shortcut bar: OK writes the settings and closes the screen with the write
        /// result in Hr; IDs other than OK and Cancel are ignored.
        /// </summary>
        public override void OnTpuCommand(TpuShortcutBar.TpuShortcut sender)
        {
          try
          {
            switch (sender.ID)
            {
              case "OK":

                Hr = SetIPConfig();

                TpuFinishWindow();

                break;

              case "Cancel":

                TpuFinishWindow();

                // Cancel reports S_OK, whatever an earlier OK may have stored in Hr.
                Hr = (uint)ReturnCode.S_OK;

                break;
            }
          }

          catch (Exception ex)
          {
            Log.Exception(ex);
          }
        }

        #endregion

#region Private helpers

        private string IpAdressShortToLong(string ip)
        {
            try
            {
                Regex regex = new Regex(@"[^.]+");
                Match match = regex.Match(ip);
                StringBuilder builder;
                bool first = true;

                builder = new StringBuilder();

                for (; match.Success; match = match.NextMatch())
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        builder.Append('.');
                    }

                    int value = int.Parse(match.Value);
                    builder.Append(value.ToString("000"));
                }

                return builder.ToString();
            }

            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return "";
        }

        private string IpAdressLongToShort(string ip)
        {
          
            try
            {
                Regex regex = new Regex(@"[^ .]+");
                Match match = regex.Match(ip);
                StringBuilder builder;
                bool first = true;
                string value;

                builder = new StringBuilder();

                for (; match.Success; match = match.NextMatch())
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        builder.Append('.');
                    }

                    // Trimming 000 leaves an empty string, which the next check turns back into a
                    // single 0.
                    value = match.Value.TrimStart('0');

                    if (value.Equals(string.Empty))
                    {
                        value = "0";
                    }

                    if (value.Length > 0)
                    {
                        builder.Append(value);
                    }
                    else
                    {
                        value = "0";
                    }
                }

                return builder.ToString();
            }

            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return "";
            
        }

#endregion
#region GUI Designer part
        /// <summary>
        /// Disposes the designer component container when called for disposing, then lets the base
        /// class release its own resources.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

    private void InitializeComponent()
    {
            this.lblIpAddress = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.lblSubnetMask = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.lblGateway = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
            this.tpuRbNoIpAddress = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRadioButton();
            this.tpuRbDHCP = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRadioButton();
            this.tpuRbFixedIP = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRadioButton();
            this.tpuSelectorIpAddress = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuSelector();
            this.tpuSelectorSubnet = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuSelector();
            this.tpuSelectorGateway = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuSelector();
            this.SuspendLayout();
            // 
            // lblIpAddress
            // 
            this.lblIpAddress.Alignment = System.Drawing.StringAlignment.Near;
            this.lblIpAddress.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblIpAddress.DoubleBuffered = true;
            this.lblIpAddress.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lblIpAddress.Location = new System.Drawing.Point(22, 79);
            this.lblIpAddress.Name = "lblIpAddress";
            this.lblIpAddress.Size = new System.Drawing.Size(95, 24);
            this.lblIpAddress.TabIndex = 30;
            this.lblIpAddress.Text = "IP address:";
            this.lblIpAddress.Transparent = true;
            // 
            // lblSubnetMask
            // 
            this.lblSubnetMask.Alignment = System.Drawing.StringAlignment.Near;
            this.lblSubnetMask.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblSubnetMask.DoubleBuffered = true;
            this.lblSubnetMask.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lblSubnetMask.Location = new System.Drawing.Point(22, 118);
            this.lblSubnetMask.Name = "lblSubnetMask";
            this.lblSubnetMask.Size = new System.Drawing.Size(95, 24);
            this.lblSubnetMask.TabIndex = 31;
            this.lblSubnetMask.Text = "Subnet mask:";
            this.lblSubnetMask.Transparent = true;
            // 
            // lblGateway
            // 
            this.lblGateway.Alignment = System.Drawing.StringAlignment.Near;
            this.lblGateway.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.lblGateway.DoubleBuffered = true;
            this.lblGateway.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lblGateway.Location = new System.Drawing.Point(22, 156);
            this.lblGateway.Name = "lblGateway";
            this.lblGateway.Size = new System.Drawing.Size(95, 24);
            this.lblGateway.TabIndex = 33;
            this.lblGateway.Text = "gateway:";
            this.lblGateway.Transparent = true;
            // 
            // tpuRbNoIpAddress
            // 
            this.tpuRbNoIpAddress.Alignment = System.Drawing.StringAlignment.Near;
            this.tpuRbNoIpAddress.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.tpuRbNoIpAddress.Checked = false;
            this.tpuRbNoIpAddress.DoubleBuffered = true;
            this.tpuRbNoIpAddress.LineAlignment = System.Drawing.StringAlignment.Center;
            this.tpuRbNoIpAddress.Location = new System.Drawing.Point(4, 4);
            this.tpuRbNoIpAddress.Name = "tpuRbNoIpAddress";
            this.tpuRbNoIpAddress.Size = new System.Drawing.Size(304, 19);
            this.tpuRbNoIpAddress.TabIndex = 1;
            this.tpuRbNoIpAddress.Text = "No IP address";
            this.tpuRbNoIpAddress.Transparent = false;
            // 
            // tpuRbDHCP
            // 
            this.tpuRbDHCP.Alignment = System.Drawing.StringAlignment.Near;
            this.tpuRbDHCP.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.tpuRbDHCP.Checked = false;
            this.tpuRbDHCP.DoubleBuffered = true;
            this.tpuRbDHCP.LineAlignment = System.Drawing.StringAlignment.Center;
            this.tpuRbDHCP.Location = new System.Drawing.Point(4, 29);
            this.tpuRbDHCP.Name = "tpuRbDHCP";
            this.tpuRbDHCP.Size = new System.Drawing.Size(304, 17);
            this.tpuRbDHCP.TabIndex = 2;
            this.tpuRbDHCP.Text = "DHCP (Automatic)";
            this.tpuRbDHCP.Transparent = false;
            // 
            // tpuRbFixedIP
            // 
            this.tpuRbFixedIP.Alignment = System.Drawing.StringAlignment.Near;
            this.tpuRbFixedIP.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
            this.tpuRbFixedIP.Checked = false;
            this.tpuRbFixedIP.DoubleBuffered = true;
            this.tpuRbFixedIP.LineAlignment = System.Drawing.StringAlignment.Center;
            this.tpuRbFixedIP.Location = new System.Drawing.Point(3, 52);
            this.tpuRbFixedIP.Name = "tpuRbFixedIP";
            this.tpuRbFixedIP.Size = new System.Drawing.Size(305, 18);
            this.tpuRbFixedIP.TabIndex = 3;
            this.tpuRbFixedIP.Text = "Fixed IP";
            this.tpuRbFixedIP.Transparent = false;
            // 
            // tpuSelectorIpAddress
            // 
            this.tpuSelectorIpAddress.BackColor = System.Drawing.Color.White;
            this.tpuSelectorIpAddress.Characters = new char[] {
        '0',
        '1',
        '2',
        '3',
        '4',
        '5',
        '6',
        '7',
        '8',
        '9'};
            this.tpuSelectorIpAddress.DoubleBuffered = false;
            this.tpuSelectorIpAddress.Location = new System.Drawing.Point(123, 71);
            this.tpuSelectorIpAddress.Name = "tpuSelectorIpAddress";
            this.tpuSelectorIpAddress.Size = new System.Drawing.Size(185, 40);
            this.tpuSelectorIpAddress.TabIndex = 4;
            this.tpuSelectorIpAddress.Transparent = true;
            this.tpuSelectorIpAddress.Value = "000.000.000.000";
            // 
            // tpuSelectorSubnet
            // 
            this.tpuSelectorSubnet.BackColor = System.Drawing.Color.White;
            this.tpuSelectorSubnet.Characters = new char[] {
        '0',
        '1',
        '2',
        '3',
        '4',
        '5',
        '6',
        '7',
        '8',
        '9'};
            this.tpuSelectorSubnet.DoubleBuffered = false;
            this.tpuSelectorSubnet.Location = new System.Drawing.Point(123, 110);
            this.tpuSelectorSubnet.Name = "tpuSelectorSubnet";
            this.tpuSelectorSubnet.Size = new System.Drawing.Size(185, 40);
            this.tpuSelectorSubnet.TabIndex = 5;
            this.tpuSelectorSubnet.Transparent = true;
            this.tpuSelectorSubnet.Value = "000.000.000.000";
            // 
            // tpuSelectorGateway
            // 
            this.tpuSelectorGateway.BackColor = System.Drawing.Color.White;
            this.tpuSelectorGateway.Characters = new char[] {
        '0',
        '1',
        '2',
        '3',
        '4',
        '5',
        '6',
        '7',
        '8',
        '9'};
            this.tpuSelectorGateway.DoubleBuffered = false;
            this.tpuSelectorGateway.Location = new System.Drawing.Point(123, 149);
            this.tpuSelectorGateway.Name = "tpuSelectorGateway";
            this.tpuSelectorGateway.Size = new System.Drawing.Size(185, 40);
            this.tpuSelectorGateway.TabIndex = 6;
            this.tpuSelectorGateway.Transparent = true;
            this.tpuSelectorGateway.Value = "000.000.000.000";
            // 
            // TpuWndBootLoaderNetwork
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.tpuSelectorGateway);
            this.Controls.Add(this.tpuSelectorSubnet);
            this.Controls.Add(this.tpuSelectorIpAddress);
            this.Controls.Add(this.tpuRbFixedIP);
            this.Controls.Add(this.tpuRbDHCP);
            this.Controls.Add(this.tpuRbNoIpAddress);
            this.Controls.Add(this.lblGateway);
            this.Controls.Add(this.lblSubnetMask);
            this.Controls.Add(this.lblIpAddress);
            this.Name = "TpuWndBootLoaderNetwork";
            this.Size = new System.Drawing.Size(320, 192);
            this.ResumeLayout(false);

    }

#endregion

#region Private Fields

        /// <summary>
        /// Boot-server link from the constructor; TpuActivate calls it directly, while SetIPConfig
        /// checks it for null first.
        /// </summary>
        private DRAVEVIO.Robotics.Paint.Controller.IRC5.BootServer.Controller _bootServer;

        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblIpAddress;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblSubnetMask;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel lblGateway;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRadioButton tpuRbNoIpAddress;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRadioButton tpuRbDHCP;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuRadioButton tpuRbFixedIP;
        /// <summary>
        /// These selectors hold their Value in padded form, which goes through IpAdressLongToShort
        /// before it is compared or written.
        /// </summary>
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuSelector tpuSelectorIpAddress;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuSelector tpuSelectorSubnet;
        private DRAVEVIO.Robotics.Paint.TPU.Controls.TpuSelector tpuSelectorGateway;
        private System.ComponentModel.IContainer components;

#endregion
    }
}
