using System;
using System.Collections.Generic;
using Custom.CuPrinterStatusMonitorService;

namespace CuPrinterStatusMonitorService.Manager
{
    /// <summary>
    /// Decides when a printer's status is worth an e-mail notice, and keeps the time of the last
    /// notice of each printer.
    /// </summary>
    public class NotificationManager
    {
        private readonly Dictionary<string, DateTime> lastNotices = new Dictionary<string, DateTime>();

        /// <summary>
        /// True when notices go by e-mail (the NOTIFICATIONS_EMAIL bit of notifications) and the
        /// printer's status has a bit of statusNotifications, or the printer is offline and
        /// offlineNotification is set; and no notice went for this printer in the last
        /// timeNotifications seconds. A true answer counts as the printer's notice from now.
        /// </summary>
        public bool IsNotificationDue(PrinterInfo printer, uint status, uint notifications, uint statusNotifications, bool offlineNotification, uint timeNotifications)
        {
            if ((notifications & GenericConst.NOTIFICATIONS_EMAIL) == 0)
            {
                return false;
            }

            if ((status & statusNotifications) == 0 && !(printer.LastOffline && offlineNotification))
            {
                return false;
            }

            DateTime now = DateTime.Now;
            DateTime last;
            if (lastNotices.TryGetValue(printer.PrinterName, out last) && now - last < TimeSpan.FromSeconds(timeNotifications))
            {
                return false;
            }

            lastNotices[printer.PrinterName] = now;
            return true;
        }
    }
}
