using System;
using System.ServiceProcess;

namespace CuPrinterStatusMonitorService {
    /// <summary>
    /// Classe che concentra le informazioni relative ai dispositivi da analizzare
    /// </summary>
    public class PrinterInfo {
        private String __printerName;
        private PTYPE __portType;
        private String __portData;
        private String __driverName;
        private LMTYPE __LMDriverType;
        private Int32? __interfaceNumber;
        /// <summary>
        /// Signed 64 bits, so the offline marker -1 can share the field with the status ranges
        /// listed on LastStatus.
        /// </summary>
        private Int64 __lastStatus;
        /// <summary>
        /// Kept separately from the status value, so offline can be checked without decoding
        /// LastStatus.
        /// </summary>
        private Boolean __lastOffline;

        /// <summary>
        /// Enum per memorizzare la tipologia del dispositivo
        /// </summary>
        public enum PTYPE {
            /// <summary>
            /// NONE is the only negative value and marks a port type that has not been detected
            /// yet. The other values are distinct powers of two.
            /// </summary>
            NONE = -1,
            USB = 1,
            COM = 2,
            ETH = 4
        }

        /// <summary>
        /// Enum per memorizzare la tipologia del Language Monitor di appartenenza del dispositivo
        /// </summary>
        public enum LMTYPE {
            /// <summary>
            /// OLD comes first, so it is also the zero value of the enum.
            /// </summary>
            OLD,
            CED
        }

        /// <summary>
        /// Nome del dispositivo
        /// </summary>
        public String PrinterName {
            get { return this.__printerName; }
            set { this.__printerName = value; }
        }

        /// <summary>
        /// Tipo di porta di collegamento del dispositivo
        /// </summary>
        public PTYPE PortType {
            get { return this.__portType; }
            set { this.__portType = value; }
        }

        /// <summary>
        /// Informazioni aggiuntive documentative relative alla porta di collegamento nel caso di porta monitorata dal Language Monitor "CED"
        /// </summary>
        public String PortData {
            get { return this.__portData; }
            set { this.__portData = value; }
        }

        /// <summary>
        /// Percorso del driver di stampa del dispositivo
        /// </summary>
        public String DriverName {
            get { return this.__driverName; }
            set { this.__driverName = value; }
        }

        /// <summary>
        /// Tipologia  di language monitor di riferimento
        /// </summary>
        public LMTYPE LMDriverType {
            get { return this.__LMDriverType; }
            set { this.__LMDriverType = value; }
        }

        /// <summary>
        /// Numero di interfaccia seriale del dispositivo nel caso di porta seriale o null.
        /// </summary>
        public Int32? InterfaceNumber {
            get { return this.__interfaceNumber; }
            set { this.__interfaceNumber = value; }
        }

        /// <summary>
        /// Ultimo valore di stato recepito dal dispositivo.
        /// Valore di stato - 64 bit:
        ///	-1						Printer offline
        ///	0-4294967295			USB Status
        ///	68719476736-0xFFFFFF	Serial Port status + IF#
        ///	OR 0xC000000000000000	-> Eth Status
        /// </summary>
        public Int64 LastStatus {
            get { return this.__lastStatus; }
            set { this.__lastStatus = value; }
        }

        /// <summary>
        /// Valore che determina se la periferica è attualmente offline
        /// </summary>
        public Boolean LastOffline {
            get { return this.__lastOffline; }
            set { this.__lastOffline = value; }
        }

        /// <summary>
        /// Costruttore che appoggia il tutto di default
        /// </summary>
        public PrinterInfo() {
            // Every new instance starts as unknown and offline, so a printer that was never polled
            // is never reported as online.
            this.__portType = PTYPE.NONE;
            // Stays null unless the port is serial, as the InterfaceNumber summary describes.
            this.__interfaceNumber = null;
            // The value -1 matches the "Printer offline" entry in the LastStatus summary, so a
            // fresh instance reads as offline there too.
            this.__lastStatus = -1;
            // Defaults to the OLD language monitor; PortData only has meaning once this is set to
            // CED.
            this.__LMDriverType = LMTYPE.OLD;
            this.__lastOffline = true;
        }
    }
}
