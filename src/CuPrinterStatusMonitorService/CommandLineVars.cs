using System;

namespace CuPrinterStatusMonitorService {
    /// <summary>
    /// Classe Container delle variabili da linea di comando del servizio
    /// </summary>
    public class CommandLineVars {
        // Lista che conterrà i nomi dei dispositivi passati da linea di comando
        private static String[] __printerName;

        // Tempo di polling in ms passato da linea di comando
        private static Int32 __loopTime;

        // Livello di verbosity dei log passato da linea di comando
        private static Int32 __logVerbosity;

        // Valore di settings di default
        private static UInt32? __settings;

        /// <summary>
        /// Lista che conterrà i nomi dei dispositivi passati da linea di comando
        /// </summary>
        public static String[] PrintersName {
            // These members are static and shared by the whole process. Parsing again overwrites
            // them for every reader.
            get { return CommandLineVars.__printerName; }
            set { CommandLineVars.__printerName = value; }
        }

        /// <summary>
        /// Tempo di polling in ms passato da linea di comando
        /// </summary>
        public static Int32 LoopTime {
            get { return CommandLineVars.__loopTime; }
            set { CommandLineVars.__loopTime = value; }
        }

        /// <summary>
        /// Livello di verbosity dei log passato da linea di comando
        /// </summary>
        public static Int32 LogVerbosity {
            get { return CommandLineVars.__logVerbosity; }
            set { CommandLineVars.__logVerbosity = value; }
        }

        /// <summary>
        /// Settings di default del DLL
        /// </summary>
        public static UInt32? Settings {
            get { return CommandLineVars.__settings; }
            set { CommandLineVars.__settings = value; }
        }

        /// <summary>
        /// Metodo per inizializzare a null le variabili di comando
        /// </summary>
        public static void Init() {
            // Only null or -1 count as "not given". Every parsing step leaves a value at this
            // default when its argument is missing, unreadable or out of range.
            CommandLineVars.PrintersName = null;
            // -1 lies outside any accepted polling range, so callers can tell that no valid time
            // was supplied.
            CommandLineVars.LoopTime = -1;
            CommandLineVars.LogVerbosity = -1;
            // Null rather than zero, because zero is itself an accepted settings value.
            CommandLineVars.Settings = null;
        }
    }
}
