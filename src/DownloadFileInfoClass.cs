/*
 * Holds download options in public fields: mode, CPU reset, retry count, internal and external
 * flash targets, and validation. Each setter only assigns its field, so callers may also set the
 * fields directly.
 */
using System.Windows.Forms;

namespace MelleRen
{
    public class DownloadFileInfoClass
    {
        public bool RenesasMode;
        public bool ResetCPU;
        public int retryCounter;
        public bool internalFlash;
        public bool externalFlash;
        public bool validateFlash;
        public void ValidateFlashing(bool mode)
        {
            validateFlash = mode;
        }

        public void SetMode(bool mode)
        {
            RenesasMode = mode;
        }

        public void SetCPUReset(bool mode)

        {
            ResetCPU = mode;
        }

        public void SetCOMRetry(int retry)
        {
            retryCounter = retry;
        }
        /// <summary>
        /// Sets both flags in one call, overwriting each.
        /// </summary>
        public void SetFlashToStore(bool intFlash, bool extFlash)
        {
            internalFlash = intFlash;
            externalFlash = extFlash;
        }

    }
}
