/*
 * Event arguments carrying one string Type, fixed by the constructor because its setter is
 * private.
 */
using System;

namespace Tordarix.BulkUSB
{
    public class BulkUSBEventArgs : EventArgs
    {
        public BulkUSBEventArgs(string type)
            : base()
        {
            Type = type;
        }

        public string Type { get; private set; }
    }
}
