/*
 * Checks IsNotificationDue, whose arguments are the printer, its status, the notification bits,
 * the status mask, the offline flag and a time in seconds. A notice needs the email bit and either
 * a status inside the mask or an offline printer with the offline flag set. The manager remembers
 * each printer's last notice, so a time above 0 holds back a repeat.
 */
using CuPrinterStatusMonitorService.Manager;
using Custom.CuPrinterStatusMonitorService;
using Xunit;

namespace CuPrinterStatusMonitorService.Tests
{
    public class NotificationManagerTests
    {
        private const uint Email = 1;
        /// <summary>
        /// A new manager per test, so no earlier notice holds back a later one.
        /// </summary>
        private readonly NotificationManager manager = new NotificationManager();
        private readonly PrinterInfo online = new PrinterInfo { PrinterName = "P1", LastOffline = false };

        [Fact]
        public void NoticesGoOnlyWithTheEmailBit()
        {
            Assert.False(manager.IsNotificationDue(online, GenericConst.NOPAPER, 0, GenericConst.NOPAPER, false, 0));
            Assert.True(manager.IsNotificationDue(online, GenericConst.NOPAPER, Email, GenericConst.NOPAPER, false, 0));
        }

        [Fact]
        public void OnlyAStatusInTheNotificationMaskIsNoticed()
        {
            Assert.False(manager.IsNotificationDue(online, GenericConst.NEARENDPAP, Email, GenericConst.NOPAPER, true, 0));
            Assert.True(manager.IsNotificationDue(online, GenericConst.NEARENDPAP | GenericConst.NOPAPER, Email, GenericConst.NOPAPER, true, 0));
        }

        [Fact]
        public void AnOfflinePrinterIsNoticedOnlyWithTheOfflineFlag()
        {
            // LastOffline is left at its default here, and that counts as offline.
            PrinterInfo offline = new PrinterInfo { PrinterName = "P2" };

            Assert.False(manager.IsNotificationDue(offline, 0, Email, GenericConst.NOPAPER, false, 0));
            Assert.True(manager.IsNotificationDue(offline, 0, Email, GenericConst.NOPAPER, true, 0));
        }

        [Fact]
        public void APrinterGetsNoSecondNoticeWithinTheNotificationTime()
        {
            PrinterInfo other = new PrinterInfo { PrinterName = "P2", LastOffline = false };
            // The first notice for P1 is due; the same printer right after is not, another printer
            // is, and a time of 0 allows the repeat.
            Assert.True(manager.IsNotificationDue(online, GenericConst.NOPAPER, Email, GenericConst.NOPAPER, false, 60));

            Assert.False(manager.IsNotificationDue(online, GenericConst.NOPAPER, Email, GenericConst.NOPAPER, false, 60));
            Assert.True(manager.IsNotificationDue(other, GenericConst.NOPAPER, Email, GenericConst.NOPAPER, false, 60));
            Assert.True(manager.IsNotificationDue(online, GenericConst.NOPAPER, Email, GenericConst.NOPAPER, false, 0));
        }
    }
}
