/*
 * A sheet shown while waiting for a peer to connect. On first appearance it lists this machine's
 * IPv4 addresses, one per line, grows the window to fit them, and shows a series message formatted
 * with the game count passed to Init. Init must therefore be called before the view appears.
 * Cancel sets a flag that Canceled reports and closes the sheet through CloseSheet, which is
 * public so other code can close it the same way.
 */
using System;
using System.Collections.Generic;

using Foundation;
using CoreFoundation;
using AppKit;
using CoreGraphics;

using System.Net;
using System.Net.Sockets;

using ShogidokoroMac.Properties;

namespace ShogidokoroMac.Base.lproj
{
    [Register("WaitConnectViewController")]
    public class WaitConnectViewController : NSViewController
    {
        int seriesGames;
        bool firstAppear = true;
        bool canceled = false;

        public WaitConnectViewController(IntPtr handle) : base(handle)
        {
        }

        public void Init(int games)
        {
            seriesGames = games;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            if (!firstAppear)
            {
                return;
            }
            firstAppear = false;

            addressLabel.StringValue = "";
            try
            {
                // Resolves this machine's own host name to get its address list.
                IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
                var ipv4List = new List<string>();
                foreach (var ip in host.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        string[] items = ip.ToString().Split('.');
                        int iRet;
                        // Keeps only addresses whose text splits into four integer parts; iRet is
                        // only used for the parse checks.
                        if (items.Length == 4 && int.TryParse(items[0], out iRet) && int.TryParse(items[1], out iRet) && int.TryParse(items[2], out iRet) && int.TryParse(items[3], out iRet))
                        {
                            ipv4List.Add(ip.ToString());
                        }
                    }
                }

                // The label's height before any text is added is taken as one line's height.
                var oneLineHeight = (int)addressLabel.Frame.Height;
                for (var i = 0; i < ipv4List.Count; ++i)
                {
                    if (i > 0)
                    {
                        addressLabel.StringValue += Environment.NewLine;
                    }
                    addressLabel.StringValue += ipv4List[i];
                }
                // The window and label grow by one line per extra address. With 3 addresses and a
                // 17-point label, delta is 34, so both get 34 points taller, and the label is
                // moved back to the origin read before the window was resized.
                if (ipv4List.Count > 1)
                {
                    var delta = oneLineHeight * (ipv4List.Count - 1);
                    var oldAbsoluteLoc = addressLabel.Frame.Location;
                    View.Window.SetFrame(new CGRect(CGPoint.Empty, new CGSize(View.Frame.Width, View.Frame.Height + delta)), false);
                    addressLabel.SetFrameSize(new CGSize(addressLabel.Frame.Width, addressLabel.Frame.Height + delta));
                    addressLabel.SetFrameOrigin(oldAbsoluteLoc);
                }

                seriesLabel.StringValue = string.Format(Resources.SetAndLogin, seriesGames);
            }
            catch (Exception ex)
            {
                // Any failure in the lookup or layout shows a stop alert and clears the series
                // text; the address label keeps whatever was added before the failure.
                AlertUtil.ShowStop(Resources.Error, ex.Message);
                seriesLabel.StringValue = "";
            }
        }

        /// <summary>
        /// Ends the sheet session, then hides and closes its window.
        /// </summary>
        public void CloseSheet(NSObject sender)
        {
            NSApplication.SharedApplication.EndSheet(View.Window);
            View.Window.OrderOut(sender);
            View.Window.PerformClose(sender);
        }

        public bool Canceled()
        {
            return canceled;
        }

        #region アウトレット
        [Outlet]
        NSTextField addressLabel { get; set; }

        [Outlet]
        NSTextField seriesLabel { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (addressLabel != null)
            {
                addressLabel.Dispose();
                addressLabel = null;
            }

            if (seriesLabel != null)
            {
                seriesLabel.Dispose();
                seriesLabel = null;
            }
        }
        #endregion

        #region イベント処理
        [Action("cancelButton_Click:")]
        void cancelButton_Click(NSObject sender)
        {
            // The flag is set before the sheet closes, so code that checks Canceled after the
            // sheet ends sees true.
            canceled = true;
            CloseSheet(sender);
        }
        #endregion
    }
}
