/*
 * Picks how a printer's status is read from its driver type and then its port type, delegating to
 * ServiceTypes per port for OLD drivers or to CuCustomWndAPI for CED drivers. The delegate's
 * result is returned, and the status goes back through dwStatus. Any combination no branch matches
 * returns ERR_NO without touching dwStatus.
 */
namespace CuPrinterStatusMonitorService
{
    public class GetStatus
    {
        public enum Errors
        {
            /// <summary>
            /// Success is -1, not zero, so callers must compare against ERR_NO rather than test for
            /// 0.
            /// </summary>
            ERR_NO = -1,
            ERR_COMMUNICATION = 1,
            ERR_LOAD_DLL = 2,
            ERR_UPDATE_DRIVER = 3,
            ERR_COMMUNICATION_TEVENT = 4,
            ERR_GENERIC = 99
        }

        public static Errors GetPrinterStatus(ref PrinterInfo pinfo, ref uint dwStatus, uint dwSettings, bool bInit)
        {
            if (pinfo.LMDriverType == PrinterInfo.LMTYPE.OLD)
            {
               
                if (pinfo.PortType == PrinterInfo.PTYPE.USB)
                {
                        // Only the USB path receives bInit.
                        return ServiceTypes.GetStatusUSB(ref pinfo, ref dwStatus, dwSettings, bInit);
                }

                else if (pinfo.PortType == PrinterInfo.PTYPE.ETH)
                {
                    return ServiceTypes.GetStatusETH(ref pinfo, ref dwStatus, dwSettings);
                }

                else if (pinfo.PortType == PrinterInfo.PTYPE.COM)
                {
                        return ServiceTypes.GetStatusCOM(ref pinfo, ref dwStatus, dwSettings);
                }
            }

            else if (pinfo.LMDriverType == PrinterInfo.LMTYPE.CED)
            {
                return CuCustomWndAPI.GetStatusCommon(ref pinfo, ref dwStatus, dwSettings);
            }

            return Errors.ERR_NO;

        }

    }

  
}
