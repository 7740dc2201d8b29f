/*
 * Wraps native UART calls for one device handle. Read and write calls hold a shared mutex, so only
 * one of them runs on the port at a time across threads.
 */
using System;
using System.Threading;

namespace Tordarix.BulkUSB
{
    public class UARTPassthrough
    {
        private IntPtr device;
        /// <summary>
        /// Created per instance and unnamed, so it only orders calls made through this object.
        /// </summary>
        private Mutex portMutex;
    
        public UARTPassthrough(IntPtr device)
        {
            this.device = device;
            portMutex = new Mutex();
        }
        
        
        protected bool UartWrite(byte [] data, int length)
        {
            portMutex.WaitOne();
            bool result = API.uart_write(device, data, 0, length);
            portMutex.ReleaseMutex();
            return result;
        }
        
        protected int UartRead(byte [] buffer, int timeout)
        {
            portMutex.WaitOne();
            int result = API.uart_read(device, buffer, 0, buffer.Length, timeout);
            portMutex.ReleaseMutex();
            return result;
        }

        protected int UartReadLength(byte[] buffer, int length, int timeout)
        {
            portMutex.WaitOne();
            int result = API.uart_read_length(device, buffer, 0, length, timeout);
            portMutex.ReleaseMutex();
            return result;
        }

        protected bool UartSetBaudrate(uint baudrate)
        {
            // Baud rate and mode changes go to the device without taking portMutex.
            return API.uart_set_baudrate(device, baudrate);
        }

        protected bool UartSetMode(byte mode)
        {
            return API.uart_set_mode(device, mode);
        }
        
    }
}
