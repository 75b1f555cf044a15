/*
 * Carries one polled audio volume level to volume event handlers.
 */
using System;

namespace CmRecord
{
    public class MicphoneVolumnEventArg : EventArgs
    {
        public Int32 Volumn { get; set; }

    }
}
