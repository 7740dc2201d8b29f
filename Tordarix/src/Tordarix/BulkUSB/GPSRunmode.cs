/*
 * Talks to the GPS receiver over the UART passthrough using NMEA-style sentences. SendMessage
 * frames and writes a command. HandleData rebuilds incoming bytes into sentences and queues each
 * one whose checksum matches, and callers drain that queue through ReceivedCount and
 * GetLastReceived. GetVersion ties these together: it polls the port, resends its query and scans
 * queued sentences for the version reply. The queue, the sentence buffer and its index are
 * instance state kept between reads, so one sentence may arrive over several UartRead calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Tordarix.BulkUSB
{
    public class GPSRunmode : UARTPassthrough
    {
        /// <summary>
        /// Complete sentences that passed the checksum, oldest first, each kept from the '$'
        /// through the hex checksum, without the CR.
        /// </summary>
        Queue<string> received;
        /// <summary>
        /// Buffer for the sentence being assembled; packetIndex is the next free slot and is reset
        /// to 0 by each '$'.
        /// </summary>
        private byte[] packet;
        private int packetIndex;

        public GPSRunmode(IntPtr device)
            : base(device)
        {
            received = new Queue<string>();
            packet = new byte[512];
        }

        public VersionInfo GetVersion()
        {
            VersionInfo version = null;
            int start = Environment.TickCount;
            int lastResend = Environment.TickCount;
            byte[] readBuffer = new byte[256];

            // The query goes out once before the loop and again about every 1000 ms inside it, for
            // up to 5000 ms in total.
            SendMessage("PESCVER,0");

            while (Environment.TickCount - start < 5000)
            {
                // Read any data
                int read = UartRead(readBuffer, 100);
                if (read > 0)
                {
                    HandleData(readBuffer, read);
                }

                // Every second, re-request the GPS version
                if (Environment.TickCount - lastResend > 1000)
                {
                    SendMessage("PESCVER,0");
                    lastResend = Environment.TickCount;
                }

                // Check first for received messages
                if (received.Count > 0)
                {
                    // Any sentence that is not a version reply is dequeued here and dropped.
                    var receivedStr = received.Dequeue();
                    if (receivedStr.Contains("$PESC,SWV,"))
                    {
                        // For a reply such as $PESC,SWV,abc*hh, split[2] is abc*hh, and the text
                        // before '*' gives versionStr abc.
                        string[] split = receivedStr.Split(new[] { ',' });
                        string versionStr = split[2].Substring(0, split[2].IndexOf('*'));
                        Console.Out.WriteLine("GPS Version: {0}", versionStr);

                        // Extract version from string
                        if (versionStr.Contains("V26-"))
                        {
                            // Takes the text between V26- and -STD; for XV26-1.2-STD the index is
                            // 5 and -STD is at 8, so a length of 3 gives 1.2.
                            int index = versionStr.IndexOf("V26-") + 4;
                            int length = versionStr.IndexOf("-STD") - index;
                            version = new VersionInfo(versionStr.Substring(index, length));
                        }
                        else if (versionStr.Contains("V13-"))
                        {
                            int index = versionStr.IndexOf("V13-") + 4;
                            int length = versionStr.IndexOf("-STD") - index;
                            version = new VersionInfo(versionStr.Substring(index, length));
                        }
                        else
                        {
                            // Without either tag, the text starts after the first lowercase v and
                            // stops one character short of -STD; for v1.2x-STD, index 1 and length
                            // 5-1-1=3 give 1.2.
                            int index = versionStr.IndexOf('v') + 1;
                            int length = versionStr.IndexOf("-STD") - index - 1;
                            version = new VersionInfo(versionStr.Substring(index, length));
                        }

                        break;
                    }

                    // Skipping the sleep lets several queued sentences be checked back to back.
                    continue;
                }

                // The thread sleeps only when nothing is queued.
                System.Threading.Thread.Sleep(500);
            }

            if (version == null)
            {
                version = new VersionInfo(0, 0, 0, 0);
            }

            return version;
        }

        public void SendMessage(String message)
        {
            // Frames the text as $message*XX followed by CR LF, where XX is the XOR checksum in
            // two uppercase hex digits; for AB, 0x41 ^ 0x42 = 0x03 gives $AB*03.
            string str = String.Format("${0}*{1:X2}\r\n", message, CheckSum(message));
            byte[] packet = Encoding.ASCII.GetBytes(str);
            UartWrite(packet, packet.Length);
        }

        public int ReceivedCount
        {
            get
            {
                return received.Count;
            }
        }

        /// <summary>
        /// Removes and returns the oldest queued sentence, not the newest, or an empty string when
        /// the queue is empty.
        /// </summary>
        public string GetLastReceived()
        {
            if (received.Count > 0)
            {
                return received.Dequeue();
            }

            return "";
        }

        public void Clear()
        {
            received.Clear();
        }

        private void HandleData(byte[] data, int length)
        {
            for (int i = 0; i < length; i++)
            {
                if (data[i] == '$')
                {
                    // Begin packet
                    packetIndex = 0;
                    packet[packetIndex++] = data[i];
                }
                else if (data[i] == 0x0D)
                {
                    // Received CR, end of packet
                    string receivedStr = Encoding.ASCII.GetString(packet, 0, packetIndex);

                    try
                    {
                        // The received checksum is the hex text after '*', and the XOR covers only
                        // the characters between '$' and '*'; a sentence with no '*' or with
                        // non-hex digits throws, and it is logged and dropped.
                        int receivedChecksum = int.Parse(receivedStr.Substring(receivedStr.IndexOf('*') + 1), NumberStyles.HexNumber);

                        if (receivedChecksum == CheckSum(receivedStr.Substring(1, receivedStr.IndexOf('*') - 1)))
                        {
                            received.Enqueue(receivedStr);
                        }
                        else
                        {
                            Console.Error.WriteLine("GPS packet checksum fail");
                        }
                    }
                    catch (Exception)
                    {
                        Console.Error.WriteLine("Exception parsing GPS data");
                    }
                }
                else
                {
                    // Normal character, store this in the buffer
                    packet[packetIndex++] = data[i];
                }
            }
        }

        /// <summary>
        /// XORs the code of every character, so for ASCII text the result is at most 0x7F and
        /// always prints as two hex digits.
        /// </summary>
        private int CheckSum(string message)
        {
            int sum = 0;

            for (int i = 0; i < message.Length; ++i)
            {
                sum ^= message[i];
            }

            return sum;
        }
    }
}
