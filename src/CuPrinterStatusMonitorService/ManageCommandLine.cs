using System;
using System.Linq;
using Custom.CuPrinterStatusMonitorService;
using Logging;

namespace CuPrinterStatusMonitorService {
    /// <summary>
    /// This class only reads the argument list and writes its results into CommandLineVars. It does
    /// not keep any state of its own between calls.
    /// </summary>
    public static class ManageCommandLine {
        // Parametro da passare da linea di comando per impostare la lista dei nomi dei dispositivi da analizzare
        private static readonly String CLPRINTERSNAME = "-printersname";

        // Parametro da passare da linea di comando per impostare il tempo di polling in ms
        private static readonly String CLLOOPTIME = "-looptime";

        // Parametro da passare da linea di comando per impostare il livello di verbosity dei log
        private static readonly String CLLOGVERBOSITY = "-logverbosity";

        // Parametro da passare da linea di comando per impostare i valori settings di default
        private static readonly String CLSETTINGS = "-settings";

        /// <summary>
        /// Metodo per processare tutti i parametri da linea di comando passati in input all'avvio del servizio
        /// </summary>
        /// <param name="cmdLineArgs">
        /// Lista di parametri.
        /// </param>
        /// <returns>
        /// Esito della scansione 
        /// </returns>
        public static Boolean GestCommandLineParams(String[] cmdLineArgs) {

            // The same position variable is reused for each option in turn. Each search starts
            // again from the beginning of the argument list.
            Int32 _pos;              // variabile locale per scandire la postazione nelle operazioni intermedie
            Int32 _tempTime;         // variabile locale per recuperare il tempo di polling dalla linea di comando
            Int32 _tempVerb;         // variabile locale per recuperare il livello di verbosity dalla linea di comando
            UInt32 _tempSettings;

            // The result turns true as soon as any option has a following value that parses, even
            // if the value was then rejected as out of range. It stays false only if nothing was
            // recognised or everything failed to parse.
            Boolean _retVal = false;       // esito dell'operazione da restituire come valore di ritorno

            // resetto le variabili di comando
            CommandLineVars.Init();

            // A null or empty argument list returns false and leaves every variable at its Init
            // default.
            if (cmdLineArgs != null && cmdLineArgs.Count() != 0) {
                // controllo l'esistenza del comando da linea di comando del loopTime
                if ((_pos = GenericFunctions.FindString(cmdLineArgs, ManageCommandLine.CLLOOPTIME, false)) != -1) {

                    // controllo se il parametro del loop time è seguito da un'altro parametro
                    if (_pos + 1 < cmdLineArgs.Count()) {
                        // A failed conversion skips only this option. The options after it are
                        // still processed.
                        try {
                            // leggo il tempo di polling indicato da linea di comando
                            _tempTime = Convert.ToInt32(cmdLineArgs[_pos + 1]);
                            // se il tempo indicato rientra nel limite imposto nelle costanti di progetto
                            if (_tempTime >= GenericConst.MINPOLLINGTIME && _tempTime <= GenericConst.MAXPOLLINGTIME) {
                                // imposto il LoopTime
                                CommandLineVars.LoopTime = _tempTime;
                            }

                            // setto il flag di operazione avvenuta con successo
                            _retVal = true;
                        } catch (Exception) {
                            // gestione dell'eccezione per un valore immesso non leggibile
                        }
                    }
                }

                // controllo l'esistenza del comando da linea di comando del livello di verbosity del logging
                if ((_pos = GenericFunctions.FindString(cmdLineArgs, ManageCommandLine.CLLOGVERBOSITY, false)) != -1) {

                    // controllo se il parametro del logging è seguito da un'altro parametro
                    if (_pos + 1 < cmdLineArgs.Count()) {
                        try {
                            // leggo il livello di verbosity del logging indicato da linea di comando
                            _tempVerb = Convert.ToInt32(cmdLineArgs[_pos + 1]);
                            // se il livello di verbosity rientra nel limite imposto nelle costanti di progetto
                            if (_tempVerb >= StatusLogger.ModeNone && _tempVerb <= StatusLogger.ModeFinal) {
                                // imposto il livello di verbosity del logging
                                CommandLineVars.LogVerbosity = _tempVerb;
                            }
                            // setto il flag di operazione avvenuta con successo
                            _retVal = true;
                        } catch (Exception) {
                            // gestione dell'eccezione per un valore immesso non leggibile
                        }
                    }
                }

                // controllo l'esistenza del comando da linea di comando dei valori settings di default
                if ((_pos = GenericFunctions.FindString(cmdLineArgs, ManageCommandLine.CLSETTINGS, false)) != -1) {

                    // controllo se il parametro dei settings è seguito da un'altro parametro
                    if (_pos + 1 < cmdLineArgs.Count()) {
                        // UInt32.Parse throws on negative numbers, on text and on values above the
                        // 32-bit range. The catch below absorbs all of these, so Settings stays
                        // null.
                        try {
                            // leggo il valore del settings indicato da linea di comando
                            _tempSettings = UInt32.Parse(cmdLineArgs[_pos + 1]);
                            // se il valore dei settings rientra nel limite ammesso
                            if (_tempSettings >= 0 && _tempSettings <= 0xFFFFFF) {
                                // imposto il settings
                                CommandLineVars.Settings = _tempSettings;
                            }

                            // setto il flag di operazione avvenuta con successo
                            _retVal = true;
                        } catch (Exception) {
                            // gestione dell'eccezione per un valore immesso non leggibile
                        }
                    }
                }

                // controllo l'esistenza del comando da linea di comando dei dispositivi da analizzare
                if ((_pos = GenericFunctions.FindString(cmdLineArgs, ManageCommandLine.CLPRINTERSNAME, false)) != -1) {

                    // controllo se il parametro del nome delle periferiche è seguito da un'altro parametro
                    if (_pos + 1 < cmdLineArgs.Count()) {

                        // Only the single argument right after the option is taken, so at most one
                        // printer is watched even though the property is an array.
                        CommandLineVars.PrintersName = new String[1];

                        // leggo il nome del dispositivo indicato da linea di comando
                        CommandLineVars.PrintersName[0] = cmdLineArgs[_pos + 1];

                        // setto il flag di operazione avvenuta con successo
                        _retVal = true;
                    }
                }
            }


            // Success does not mean every option was set. Callers must still check each
            // CommandLineVars value against its default.
            return _retVal;
        }
    }
}
