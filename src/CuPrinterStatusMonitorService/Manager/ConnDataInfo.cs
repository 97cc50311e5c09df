/*
 * Holds one unsigned status flag word, starting at zero, behind a plain get/set property.
 */
namespace CuPrinterStatusMonitorService.Manager
{
    public class ConnDataInfo
    {
        private uint m_StatusFlag;

        public ConnDataInfo()
        {
            this.StatusFlag = 0;
        }

        /// <summary>
        /// Any uint is stored as given; no bits are checked or masked.
        /// </summary>
        public uint StatusFlag
        {
            get
            {
                return this.m_StatusFlag;
            }
            set
            {
                this.m_StatusFlag = value;
            }
        }
    }
}
