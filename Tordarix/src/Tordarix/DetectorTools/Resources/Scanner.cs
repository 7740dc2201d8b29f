/*
 * Plain data holders for a detector unit, its processors and its queued device tasks.
 * DetectorDevice keeps its processors in a Hashtable that is exposed both as a public field and as
 * a property, and it offers a typed array copy of them. ProcessorInfo turns its raw type byte into
 * a CEnumerator.DeviceProcessor value. QueuedTask stores its code as enum-name text and parses it
 * when eCode is read.
 */
using System;
using System.Collections;
using System.Drawing;

#region Namespace
// -----------------------------------------------------------------------
// The common file for LIB Device Tools and Detector Tools
// Note: TO Linux and don't change platform dependent code
// -----------------------------------------------------------------------
#endregion

namespace Tordarix.DetectorTools.Resources
{
    public class DetectorDevice
    {
        public int ProductId { get; set; }
        public byte DeviceType { get; set; }
        public byte DivisionType { get; set; }
        public byte UnitRecordType { get; set; }
        public byte PackedRecordSize { get; set; }
        public int Status { get; set; }
        public string SerialNumber { get; set; }
        public string CompletSerialNumber { get; set; }
        public bool ValidSerialNumber { get; set; }
        public string MainURLString { get; set; }
        public string URLString { get; set; }
        public int NumRecordPages { get; set; }
        public int RecordsPerPage { get; set; }
        public int DBType { get; set; }
        public string UnitDBVersion { get; set; }
        public string CurrentDBVersion { get; set; }
        public Bitmap AdBanner { get; set; }
        public Bitmap ConnectionImage { get; set; }

        public DetectorDevice()
        {
            this.DeviceType = 0;
            this.ProductId = 0;
            this.DivisionType = 0;
            this.UnitRecordType = 0;
            this.PackedRecordSize = 0;
            // Int32.MinValue is the not-set marker for Status; RecordsPerPage gets the same marker
            // below.
            this.Status = Int32.MinValue;
            this.SerialNumber = string.Empty;
            this.CompletSerialNumber = string.Empty;
            this.ValidSerialNumber = false;
            this.MainURLString = string.Empty;
            this.URLString = string.Empty;
            this.RecordsPerPage = Int32.MinValue;
            this.RecordsPerPage = Int32.MinValue;
            // Created here so that ProcessorArray has a table to read before any processor is
            // added.
            this.m_htProcessors = new Hashtable();
        }

        public Hashtable m_htProcessors;
        /// <summary>
        /// Reads and writes m_htProcessors directly, so the field and this property refer to the
        /// same table.
        /// </summary>
        public Hashtable Processors
        {
            get
            {
                return this.m_htProcessors;
            }
            set
            {
                this.m_htProcessors = value;
            }
        }

        public ProcessorInfo[] ProcessorArray
        {
            get
            {
                // Builds a new array on each get, sized to the current count. Every value in the
                // table must be a ProcessorInfo or CopyTo throws, and the order follows Hashtable
                // enumeration, not insertion.
                ProcessorInfo[] arrProcessors = new ProcessorInfo[m_htProcessors.Count];
                m_htProcessors.Values.CopyTo(arrProcessors, 0);
                return arrProcessors;
            }
        }
    }

    public class ProcessorInfo
    {
        public byte ProcessorType { get; set; }
        public CStructs.VersionInfo UnitVersion { get; set; } 
        public CStructs.VersionInfo CalVersion { get ; set; } 
        public CStructs.VersionInfo UpdateVersion { get; set; } 
        public byte[] Signature { get; set; } 
        public byte[] Firmware { get; set; } 
        public int FirmwareLength { get; set; } 
        public int HeaderIdx { get; set; } 
        public CEnumerator.VERSION_UPDATE VersionStatus { get; set; }

        public CEnumerator.DeviceProcessor  eProcessorType
        {
            get
            {
                // Only 0 to 4, 6 and 7 have their own cases; 5 and every value from 8 up fall to
                // USB. Example: ProcessorType 5 returns USB.
                switch (this.ProcessorType)
                {
                    // 4: Antenna Version Flash
                    case 4:
                        return CEnumerator.DeviceProcessor.Antenna;

                    // 6: Audio Processor Version
                    case 6: 
                            return CEnumerator.DeviceProcessor.Audio;

                    // 7: Audio Flash Processor Version
                    case 7: 
                        return CEnumerator.DeviceProcessor.AudioFlash;

                    // 2: Display Flash Processor Version
                    case 2: 
                        return CEnumerator.DeviceProcessor.Display;

                    // 1: GPS Processor Version
                    case 1: 
                        return CEnumerator.DeviceProcessor.GPS;

                    // 0: Main Processor Version
                    case 0: 
                        return CEnumerator.DeviceProcessor.Main;

                    // 3: Receiver Flash Processor Version
                    case 3: 
                        return CEnumerator.DeviceProcessor.Receiver;

                    //  USB Flash Processor Version
                    default:
                        return CEnumerator.DeviceProcessor.USB;
                }
            }
        }
    }

    public class QueuedTask
    {
        public int QKey { get; set; }
        public int TaskKey { get; set; }
        public string SerialNumber { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Argument { get; set; }
        public DateTime QDate { get; set; }
        public DateTime RunTime { get; set; }

        public QueuedTask()
        {
            this.QKey = Int32.MinValue;
            this.TaskKey = Int32.MinValue;
            this.SerialNumber = string.Empty;
            // Stored as the enum member's name so that eCode can parse it back; a new task starts
            // as NONE.
            this.Code = CEnumerator.DEVICE_TASK_CODE.NONE.ToString();
            this.Name = string.Empty;
            this.Argument = string.Empty;
            // new DateTime() equals DateTime.MinValue, which serves as the not-set value for both
            // times.
            this.QDate = new DateTime();
            this.RunTime = new DateTime();
        }

        public CEnumerator.DEVICE_TASK_CODE eCode
        {
            get
            {
                // Enum.Parse is case-sensitive here and throws ArgumentException for empty text or
                // text that names no member, so Code should come from a DEVICE_TASK_CODE value's
                // ToString.
                return (CEnumerator.DEVICE_TASK_CODE)Enum.Parse(typeof(CEnumerator.DEVICE_TASK_CODE), this.Code);
            }
        }
    }
}
