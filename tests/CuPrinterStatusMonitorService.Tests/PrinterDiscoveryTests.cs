/*
 * Checks how device status bits become spooler status. TranslateStatusCode maps the bits, and
 * ApplyPrinterStatus writes the result for a printer, which GetPrinterStatus reads back, and keeps
 * the raw bits in LastStatus. Setting bits change the outcome: an offline or unreachable printer
 * is marked only with its ignore setting, and head-up or cover-open while spooling, or a notch
 * error, turns into the paper-jam bit. An unknown printer name ends in ServiceException.
 */
using Custom.CuPrinterStatusMonitorService;
using Logging;
using Xunit;

namespace CuPrinterStatusMonitorService.Tests
{
    public class PrinterDiscoveryTests : ServiceTestBase
    {
        [Fact]
        public void TranslateStatusCodeMapsEachDeviceBitToItsSpoolerBit()
        {
            Assert.Equal(0u, PrinterDiscovery.TranslateStatusCode(0));
            Assert.Equal(StatusBits.FlagBit4, PrinterDiscovery.TranslateStatusCode(GenericConst.NOPAPER));
            Assert.Equal(StatusBits.FlagBit22, PrinterDiscovery.TranslateStatusCode(GenericConst.NOHEAD | GenericConst.NOCOVER));
            // Four device bits give only three spooler bits, so at least two of them share one.
            Assert.Equal(StatusBits.FlagBit1 | StatusBits.FlagBit3 | StatusBits.FlagBit24,
                PrinterDiscovery.TranslateStatusCode(GenericConst.RAMERROR | GenericConst.EEPROMERROR | GenericConst.PAPERJAM | GenericConst.VIRTUALENDPAP));
            // Device bits with no spooler bit are dropped.
            Assert.Equal(0u, PrinterDiscovery.TranslateStatusCode(GenericConst.NOTCHPOSOK | GenericConst.RXCHARS));
        }

        [Fact]
        public void ApplyPrinterStatusWritesTheTranslatedStatusIntoTheSpooler()
        {
            AddPrinter("P1");
            PrinterInfo printer = UsbPrinter("P1");
            uint status = GenericConst.NOPAPER | GenericConst.PAPERJAM;

            PrinterDiscovery.ApplyPrinterStatus(ref printer, status, 0);

            Assert.Equal(PrinterDiscovery.TranslateStatusCode(status), PrinterDiscovery.GetPrinterStatus("P1"));
            // LastStatus keeps the raw device bits, not the translated ones.
            Assert.Equal(status, printer.LastStatus);
        }

        [Theory]
        [InlineData(true, false, 0u)]
        [InlineData(true, true, 0x80u)]
        [InlineData(false, false, 0u)]
        [InlineData(false, true, 0x1000u)]
        public void AnOfflineOrUnreachablePrinterIsMarkedOnlyWithItsIgnoreBit(bool offline, bool ignoreBit, uint expected)
        {
            // Starting at status 5 shows the call replaces it: without the ignore setting the
            // status is cleared to 0.
            AddPrinter("P1", printerState: 5);
            PrinterInfo printer = UsbPrinter("P1");
            // Each case passes the setting that matches its status: the offline bit for
            // PRNSTATUS_OFFLINE, the not-available bit for PRNSTATUS_COMMERR.
            uint setting = offline ? GenericConst.SETTINGS_SET_IGN_OFFILINE : GenericConst.SETTINGS_SET_IGN_NOTAVAILABLE;

            PrinterDiscovery.ApplyPrinterStatus(ref printer, offline ? GenericConst.PRNSTATUS_OFFLINE : GenericConst.PRNSTATUS_COMMERR, ignoreBit ? setting : 0);

            Assert.Equal(expected, PrinterDiscovery.GetPrinterStatus("P1"));
            // In every case LastStatus becomes -1 instead of the status that was passed.
            Assert.Equal(-1, printer.LastStatus);
        }

        [Fact]
        public void HeadUpOrCoverOpenWhileSpoolingIsAPaperJamWithItsSetting()
        {
            AddPrinter("P1");
            PrinterInfo printer = UsbPrinter("P1");
            uint status = GenericConst.NOCOVER | GenericConst.SPOOLING | GenericConst.NOPAPER;

            PrinterDiscovery.ApplyPrinterStatus(ref printer, status, 0);
            // Each bit keeps its own mapping: cover to FlagBit22, spooling to FlagBit10, no paper
            // to FlagBit4.
            Assert.Equal(StatusBits.FlagBit22 | StatusBits.FlagBit10 | StatusBits.FlagBit4, PrinterDiscovery.GetPrinterStatus("P1"));

            PrinterDiscovery.ApplyPrinterStatus(ref printer, status, GenericConst.SETTINGS_SET_PJAM_HUPSPOOL);
            // With the setting, the cover and spooling bits become FlagBit3 and the paper bit
            // stays.
            Assert.Equal(StatusBits.FlagBit3 | StatusBits.FlagBit4, PrinterDiscovery.GetPrinterStatus("P1"));

            // Without spooling, the head or cover stays what it is.
            PrinterDiscovery.ApplyPrinterStatus(ref printer, GenericConst.NOHEAD, GenericConst.SETTINGS_SET_PJAM_HUPSPOOL);
            Assert.Equal(StatusBits.FlagBit22, PrinterDiscovery.GetPrinterStatus("P1"));
        }

        [Fact]
        public void ANotchErrorIsAPaperJamWithItsSetting()
        {
            AddPrinter("P1");
            PrinterInfo printer = UsbPrinter("P1");

            PrinterDiscovery.ApplyPrinterStatus(ref printer, GenericConst.NOTCHERROR, 0);
            Assert.Equal(StatusBits.FlagBit6, PrinterDiscovery.GetPrinterStatus("P1"));

            // SETTINGS_SET_PJAM_NOTCHERR turns FlagBit6 into FlagBit3.
            PrinterDiscovery.ApplyPrinterStatus(ref printer, GenericConst.NOTCHERROR, GenericConst.SETTINGS_SET_PJAM_NOTCHERR);
            Assert.Equal(StatusBits.FlagBit3, PrinterDiscovery.GetPrinterStatus("P1"));
        }

        [Fact]
        public void AnUnknownPrinterEndsInServiceException()
        {
            PrinterInfo printer = UsbPrinter("Nowhere");

            // The printer name was never added, so opening it fails.
            var error = Assert.Throws<ServiceException>(() => PrinterDiscovery.ApplyPrinterStatus(ref printer, 0, 0));

            Assert.Equal(ServiceException.ServiceError.ERR_OPEN_PRINTER, error.CErrorCode);
        }

        [Fact]
        public void IsPrinterAvailableFollowsTheWorkOfflineAttribute()
        {
            // 0x400 on top of 0x40 makes a printer unavailable; a name that was never added is
            // unavailable too.
            AddPrinter("Online", attributes: 0x40);
            AddPrinter("Offline", attributes: 0x40 | 0x400);

            Assert.True(PrinterDiscovery.IsPrinterAvailable("Online"));
            Assert.False(PrinterDiscovery.IsPrinterAvailable("Offline"));
            Assert.False(PrinterDiscovery.IsPrinterAvailable("Nowhere"));
        }
    }
}
